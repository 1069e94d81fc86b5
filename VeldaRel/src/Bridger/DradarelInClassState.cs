/*
 * In-class states numbered 0 to 3 in order; None is the default.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelInClassState
    {
        DradarelInClassStateNone,
        DradarelInClassStateOpening,
        DradarelInClassStateRunning,
        DradarelInClassStateStopped
    }
}
