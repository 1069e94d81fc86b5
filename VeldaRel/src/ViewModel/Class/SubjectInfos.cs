namespace VeldaRel.ViewModel.Class
{
    /// <summary>
    /// 学生端班级的一个科目
    /// </summary>
    public class SubjectInfos
    {
        /// <summary>
        /// Plain data without change notice; values must be final before the item is added.
        /// </summary>
        public int SubjectId { get; set; }

        public string SubjectName { get; set; }

        public string TeacherName { get; set; }

        /// <summary>
        /// 课件数
        /// </summary>
        public int LessionCount { get; set; }

        public bool IsNewCourse { get; set; }
    }
}
