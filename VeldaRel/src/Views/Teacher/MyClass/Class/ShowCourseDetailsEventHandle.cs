namespace VeldaRel.Views.Teacher.MyClass.Class
{
    /// <summary>
    /// Receives the ShowCourseDetailInfo of the course whose details are to be shown.
    /// </summary>
    public delegate void ShowCourseDetailsEventHandle(ShowCourseDetailInfo info);
}
