/*
 * File states numbered 0 to 3; Closed is the zero default.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelPlayerFileState
	{
		DradarelPlayerFileClosed,

		DradarelPlayerFileOpening,

		DradarelPlayerFileOpened,

		DradarelPlayerFileOpenFailed
	}
}
