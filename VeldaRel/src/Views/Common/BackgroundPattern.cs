using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Views.Common.Record;

namespace VeldaRel.Views.Common
{
    /// <summary>
    /// 白板背景：System 用 Pattern，Solid 用 Color，User 用 PicUrl 指向的图片。
    /// </summary>
    public class BackgroundPattern
    {
        public BackgroundPatternType Type { get; set; }

        public int Pattern { get; set; }

        public DradarelRgb24 Color { get; set; }

        public string PicUrl { get; set; }
    }
}
