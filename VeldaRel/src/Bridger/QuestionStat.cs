namespace VeldaRel.Bridger
{
    /// <summary>
    /// Flag of the native Stat calls: which statistic comes back as JSON.
    /// </summary>
    public enum QuestionStat
    {
        Base = 1,
        AnswerList = 2,
        ErrorAnswer = 3,
        NoAnswer = 4
    }
}
