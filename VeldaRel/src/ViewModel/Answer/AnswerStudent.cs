namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 答题统计中的一个学生
    /// </summary>
    public class AnswerStudent
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 答题图片（主观题答题文件）
        /// </summary>
        public string AnswerPic { get; set; }

        /// <summary>
        /// False only for students in the NoAnswer group of class course statistics.
        /// </summary>
        public bool IsAnswer { get; set; }
    }
}
