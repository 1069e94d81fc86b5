namespace VeldaRel.ViewModel.SelectGrade
{
    /// <summary>
    /// 选择年级窗口的班级
    /// </summary>
    public class SelectGradeViewModel
    {
        /// <summary>
        /// Plain data; later changes are not reported to a bound view.
        /// </summary>
        public int ClassId { get; set; }

        public string ClassName { get; set; }
    }
}
