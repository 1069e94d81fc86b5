namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 问题构造部位：题干、答案、解析
    /// </summary>
    public enum QuestionBulidType
    {
        Stem,
        Answer,
        Explain
    }
}
