namespace VeldaRel.Business.Model
{
    /// <summary> 
    /// 操作指导信息
    /// </summary>
    public class UserGuideInfo: BaseModel
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 封面图
        /// </summary>
        public string PicUrl { get; set; }

        /// <summary>
        /// 视频
        /// </summary>
        public string VideoUrl { get; set; }

        /// <summary>
        /// 迭代版本
        /// </summary>
        public long Version { get; set; }
    }
}
