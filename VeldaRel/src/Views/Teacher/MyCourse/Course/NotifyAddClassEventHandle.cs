namespace VeldaRel.Views.Teacher.MyCourse.Course
{
    /// <summary>
    /// 通知添加班级
    /// </summary>
    public delegate void NotifyAddClassEventHandle();
}
