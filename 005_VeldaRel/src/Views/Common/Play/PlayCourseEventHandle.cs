using VeldaRel.Component.VodPlay;

namespace VeldaRel.Views.Common.Play
{
    public delegate void PlayCourseEventHandle(CoursePlayInfo info);
}
