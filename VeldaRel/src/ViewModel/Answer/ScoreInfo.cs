namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 打分列表的一项
    /// </summary>
    public class ScoreInfo
    {
        public int Score { get; set; }

        public override string ToString()
        {
            // The list shows the score number.
            return Score.ToString();
        }
    }
}
