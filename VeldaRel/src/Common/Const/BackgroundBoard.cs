using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Utils.ImageLoad;

namespace VeldaRel.Common.Const
{
    /// <summary>
    /// 底图选择列表的一项：预设底图带 Pattern，纯色底图带 Color；缩略图任务随对象创建。
    /// </summary>
    public class BackgroundBoard
    {
        /// <summary>
        /// Created here so every item has its own thumbnail task from the start.
        /// </summary>
        public BackgroundBoard()
        {
            ImageTask = new ImageTask();
        }

        public byte Pattern { get; set; }

        public DradarelRgb24 Color { get; set; }

        public ImageTask ImageTask { get; set; }
    }
}
