namespace VeldaRel.ViewModel.Course
{
    /// <summary>
    /// 课件标签
    /// </summary>
    public class CourseTag
    {
        public string Tag { get; set; }
    }
}
