namespace VeldaRel.Business.Model
{
    /// <summary>
    /// Same fields as CloudCourseDownloadModel; DownloadCourseWindow holds either one in a
    /// CloudCourseDownloadModel variable.
    /// </summary>
    public class SchoolCourseDownloadModel : CloudCourseDownloadModel
    {
    }
}
