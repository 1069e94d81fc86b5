using System.Collections.Generic;
using VeldaRel.Bridger.Activity;
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Params
{
    public class ActivityAnswerListParams
    {
        public int ActivityId { get; set; }

        public string Guid { get; set; }

        public List<int> NoAnswerStudentList { get; set; }

        public QuestionType QuestionType { get; set; }

        public int RightAnswer { get; set; }

        public string RightListenListStr { get; set; }

        /// <summary>
        /// Per-student answers use the Bridger activity type, so this params class depends on
        /// VeldaRel.Bridger.Activity.
        /// </summary>
        public List<ActivitySubQuestionAnswerInfo> StudentList { get; set; }
    }
}
