/*
 * Recorder states: StateNone 0, StatePaused 1, StateRecording 2.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelRecorderState
    {
        StateNone = 0,

        StatePaused,

        StateRecording
    }
}
