using VeldaRel.Business.Enum;

namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 错题本列表的一项；SortType 为载入它的页签（错题或未作答）
    /// </summary>
    public class WrongQuestionItem
    {
        public int Id { get; set; }

        public int QuestionId { get; set; }

        public string Guid { get; set; }

        public string Name { get; set; }

        public int CourseId { get; set; }

        public string CourseName { get; set; }

        public int ActivityId { get; set; }

        /// <summary>
        /// Every item in a page gets the type passed to WrongQuestionListViewModel.Add for that
        /// page.
        /// </summary>
        public WrongQuestionType SortType { get; set; }
    }
}
