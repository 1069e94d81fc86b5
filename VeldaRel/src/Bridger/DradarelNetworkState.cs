/*
 * Network states numbered 0 to 4 in declaration order, with None pinned to 0.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelNetworkState
    {
        DradarelNetworkStateNone = 0,
        DradarelNetworkStateOpening,
        DradarelNetworkStateRunning,
        DradarelNetworkStateClosed,
        DradarelNetworkStateException
    }
}
