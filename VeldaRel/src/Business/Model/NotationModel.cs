using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class NotationModel
    {
        public string AnswerFile { get; set; }

        public int QuestionId { get; set; }

        public IList<NotationScoreModel> NotationScoreList { get; set; }

        /// <summary>
        /// 得分：NotationScoreList 第一项的分数，-1 为未打分
        /// </summary>
        public int Score
        {
            // Only the first entry counts; any later entries are ignored. A null list and an empty
            // list both give -1, so a real score of -1 can't be told apart from no score. The
            // property has no setter; it is always derived from NotationScoreList.
            get { return NotationScoreList != null && NotationScoreList.Count > 0 ? NotationScoreList[0].Score : -1; }
        }

        public int StudentId { get; set; }

        public string SubjectiveGuid { get; set; }

        public long SubjectiveVersion { get; set; }
    }
}
