/*
 * Callback contract for progress and per-parameter regression results. MessageRelay forwards each
 * call to a BackgroundWorker.
 */
using System;

namespace BelneLia.Ethylene.Furnace {
    public interface IProgress {
        void Progress(string text, int position, int limit);
        void Regressed(string parameter, int terms, double correlation, double error, double quality, string comment);
        void Regressing(string parameter);
    }
}
