using System.Collections.Generic;

namespace VeldaRel.Utils.Advert
{
    /// <summary>
    /// 一所学校的推广图片（本地已下载的图片文件名，按显示顺序）。
    /// </summary>
    public class UserAdvert
    {
        public int SchoolId { get; set; }

        /// <summary>
        /// Starts empty, so Load can add names to it directly.
        /// </summary>
        public List<string> Items { get; set; } = new List<string>();
    }
}
