using VeldaRel.Bridger;
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Model
{
    public class StudentQuestionModel
    {
        public short Answer { get; set; }

        /// <summary>
        /// Bridger type carried alongside the plain Answer and AnswerPic fields.
        /// </summary>
        public DradarelAnswerPackage AnswerPackage { get; set; }

        public string AnswerPic { get; set; }

        public string ListenListStr { get; set; }

        public int QuestionId { get; set; }

        public QuestionType QuestionType { get; set; }
    }
}
