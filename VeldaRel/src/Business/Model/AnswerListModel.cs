namespace VeldaRel.Business.Model
{
    public class AnswerListModel
    {
        /// <summary>
        /// Answer and RightAnswer are both ints, so they can be compared directly.
        /// </summary>
        public int Answer { get; set; }

        public int AnswerId { get; set; }

        public string AnswerPic { get; set; }

        public int BigQuestionNo { get; set; }

        public string Guid { get; set; }

        public int Id { get; set; }

        public int QuestionType { get; set; }

        public int RightAnswer { get; set; }

        public int SmallQuestionNo { get; set; }
    }
}
