namespace VeldaRel.Common
{
    /// <summary>
    /// There is no zero member, so default(QuestionSortType) is not a named value.
    /// </summary>
    public enum QuestionSortType
    {
        Wrong = 1,
        NoAnswer = 2,
    }

    /// <summary>
    /// 登录者的类型
    /// </summary>
    public enum LoginUserType
    {
        Guest = 0,
        Teacher = 1,
        Student = 2
    }

    /// <summary>
    /// 通知来源
    /// </summary>
    public enum NoticeSourceType
    {
        Student = 0,
        School = 1,
        System = 2
    }

    /// <summary>
    /// 课程类型: 白板/视频
    /// </summary>
    public enum CourseContentType
    {
        /// <summary>
        /// Starts at 1, so zero is not a named value here either.
        /// </summary>
        Whiteboard = 1,
        Video = 2
    }


    /// <summary>
    /// 课程页面中: 当前登录者的类型 
    /// </summary>
    public enum CourseUserType
    {
        Guest = 0,
        Teacher = 1,
        /// <summary>
        /// Takes the implicit value 2, the same as LoginUserType.Student.
        /// </summary>
        Student
    }
}
