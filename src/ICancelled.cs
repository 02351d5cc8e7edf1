/*
 * MessageRelay answers this single query from its worker's CancellationPending flag.
 */
namespace BelneLia.Ethylene.Furnace {
    public interface ICancelled {
        bool HasCancelled();
    }
}
