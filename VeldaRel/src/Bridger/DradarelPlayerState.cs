/*
 * Player states start at 1, so the default value 0 names no member.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelPlayerState
    {
        DradarelPlayerPaused = 1,
        DradarelPlayerBuffering,
        DradarelPlayerPlaying
    }
}
