namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 可选为答案的一项：A、B、C…
    /// </summary>
    public class OptionViewModel
    {
        /// <summary>
        /// 从0开始的选项序号
        /// </summary>
        public int Index { get; set; }

        public string Name { get; set; }
    }
}
