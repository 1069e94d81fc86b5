/*
 * Course locations numbered 0 to 2 in declaration order; None is the zero default.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelCourseLocationType
    {
        DradarelCourseLocationTypeNone,

        DradarelCourseLocationTypeCloud,

        DradarelCourseLocationTypeSchoolLibrary
    }
}
