namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// 文本墨迹的一个字号：显示名和字号值
    /// </summary>
    public class DradarelFontSizeInfo
    {
        /// <summary>
        /// Name is the text shown for the size; Num is the size value itself.
        /// </summary>
        public string Name { get; set; }

        public int Num { get; set; }
    }
}
