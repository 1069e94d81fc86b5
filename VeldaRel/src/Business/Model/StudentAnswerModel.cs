namespace VeldaRel.Business.Model
{
    public class StudentAnswerModel
    {
        /// <summary>
        /// short, matching StudentQuestionModel.Answer. Values are narrowed when copied from an
        /// int.
        /// </summary>
        public short Answer { get; set; }

        public string AnswerPic { get; set; }

        public string ListenListStr { get; set; }

        public int QuestionId { get; set; }

        public string SubjectiveGuid { get; set; }
    }
}
