
/*
 * Declares a void callback type that takes one CoursePlayInfo argument.
 */
namespace VeldaRel.Views.Common.Play
{
    public delegate void PlayCourseEventHandle(CoursePlayInfo info);
}
