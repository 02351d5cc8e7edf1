/*
 * Adapts a BackgroundWorker to the message, progress and cancellation interfaces. Every call goes
 * through ReportProgress with percentage 0, so the worker needs WorkerReportsProgress set or
 * ReportProgress throws. The ProgressChanged handler must check the payload's type, since it may
 * be a Progress tagged with a ProgressType or, for log lines, a plain string.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace BelneLia.Ethylene.Furnace {
    class Progress {
        public ProgressType Type;
        public object Info;
        public Progress(ProgressType type, object info) {
            this.Type = type;
            this.Info = info;
        }
    }

    class MessageRelay : IMessage, IProgress, ICancelled {
        private BackgroundWorker _backgroundWorker;

        public MessageRelay(BackgroundWorker backgroundWorker) {
            this._backgroundWorker = backgroundWorker;
        }

        public void Progress(string text, int position, int limit) {
            // The text argument is dropped; only position and limit are sent, as a two-item int
            // array.
            _backgroundWorker.ReportProgress(0, new Progress(ProgressType.ProgressRegression, new int[] { position, limit }));
        }

        public void Regressed(string parameter, int terms, double correlation, double error, double quality, string comment) {
            // Numbers use invariant-culture fixed decimals, e.g. correlation 0.987654 gives
            // "0.98765" (F5) and error 1.23456 gives "1.235" (F3).
            _backgroundWorker.ReportProgress(0, new Progress(ProgressType.Regressed, new string[] { parameter, terms.ToString(CultureInfo.InvariantCulture.NumberFormat), correlation.ToString("F5", CultureInfo.InvariantCulture.NumberFormat), error.ToString("F3", CultureInfo.InvariantCulture.NumberFormat), quality.ToString("F1", CultureInfo.InvariantCulture.NumberFormat), comment }));
        }

        public void Regressing(string parameter) {
            _backgroundWorker.ReportProgress(0, new Progress(ProgressType.Regressing, parameter));
        }

        bool ICancelled.HasCancelled() {
            return _backgroundWorker.CancellationPending;
        }

        public void Log(MessageType messageType, string message) {
            // Input messages pass through unchanged. Others are prefixed with the type name, and a
            // null message still sends the bare prefix.
            if (messageType == MessageType.Input) {
                this._backgroundWorker.ReportProgress(0, message);
            }
            else if (message == null) {
                this._backgroundWorker.ReportProgress(0, $"{messageType}: ");
            }
            else {
                this._backgroundWorker.ReportProgress(0, $"{messageType}: {message}");
            }
        }
    }
}
