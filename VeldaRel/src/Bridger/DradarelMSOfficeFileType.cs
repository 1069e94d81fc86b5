/*
 * Office file kinds: None is 0 and PPT is 1.
 */
namespace VeldaRel.Bridger
{
	public enum DradarelMSOfficeFileType
	{
		DradarelMSOfficeFileTypeNone,

		DradarelMSOfficeFileTypePPT
	}
}
