namespace VeldaRel.Business.Model
{
    public class ActivityAnswerDownInfoModel
    {
        public string AnswerFileName { get; set; }

        public string SubjectiveGuid { get; set; }

        /// <summary>
        /// SubjectiveVersion is a long; keep it 64-bit when comparing.
        /// </summary>
        public long SubjectiveVersion { get; set; }
    }
}
