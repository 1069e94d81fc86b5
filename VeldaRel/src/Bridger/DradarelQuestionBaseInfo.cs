namespace VeldaRel.Bridger
{
    /// <summary>
    /// Cloud identity of a question in a course's question set. Id is 0 or less while the question
    /// was never saved to the cloud.
    /// </summary>
    public struct DradarelQuestionBaseInfo
    {
        public string Guid;
        public int Id;
        public int Version;
        public string CreateTime;
    }
}
