namespace VeldaRel.Business.Model
{
    public class NotationModel
    {
        public string AnswerFile { get; set; }

        public int QuestionId { get; set; }

        /// <summary>
        /// 得分（分数列表中的位置，-1 为未打分）
        /// </summary>
        public int Score { get; set; }

        public int StudentId { get; set; }

        public string SubjectiveGuid { get; set; }

        public long SubjectiveVersion { get; set; }
    }
}
