/*
 * Download task kinds numbered implicitly 0 to 7 in declaration order; inserting a member shifts
 * every later value wherever the number is exchanged.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelDownloadTaskType
    {
        DradarelDownloadTaskTypeNone,

        DradarelDownloadTaskTypeQuestion,

        DradarelDownloadTaskTypeCourse,

        DradarelDownloadTaskTypeCourseExtInfo,

        DradarelDownloadTaskTypeAnswerPackage,

        DradarelDownloadTaskTypeMarkingPackage,

        DradarelDownloadTaskTypeGeneralFile,

        DradarelDownloadTaskTypeActivity
    }
}
