namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 解析类型，取值与 TitleType、AnswerType 相同（写入 explain_type）
    /// </summary>
    public enum DradarelQuestionExplainType
    {
        None,
        Image,
        Text,
        Whiteboard
    }
}
