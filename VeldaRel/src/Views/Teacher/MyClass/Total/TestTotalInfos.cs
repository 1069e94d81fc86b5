namespace VeldaRel.Views.Teacher.MyClass.Total
{
    /// <summary>
    /// 测验统计列表的一项；Index 是在列表中的位置。
    /// </summary>
    public class TestTotalInfos : QuestionTestTotalItemInfo
    {
        /// <summary>
        /// Adds only the list position to the inherited question statistics.
        /// </summary>
        public int Index { get; set; }
    }
}
