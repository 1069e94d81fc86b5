/*
 * Placement modes whose explicit values 20 and 40 must stay as declared.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelFixedPos
    {
        DradarelFixedPosNone,

        /// <summary>
        /// Implicitly 1, following None at 0.
        /// </summary>
        DradarelFixedPosOriginSizeAndCenter,

        DradarelFixedPosKeepAspectRatioAndFitFullScreenAndCenter = 20,

        DradarelFixedPosFitFullScreen = 40
    }
}
