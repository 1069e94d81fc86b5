/*
 * Holds the URLs for an uploaded course. The two subclasses add no members, so they carry the same
 * three URLs under distinct types.
 */
namespace VeldaRel.Business.Model
{
    public class UploadCourseModel
    {
        /// <summary>
        /// 视频封面图的相对URL
        /// </summary>
        public string PicUrl { get; set; }

        public string VideoUrl { get; set; }

        public string SourceFileUrl { get; set; }
    }

    /// <summary>
    /// 附件类型校验返回信息
    /// </summary>
    public class UploadCourseExtInfoModel : UploadCourseModel
    {
    }

    /// <summary>
    /// 图片类型校验返回信息
    /// </summary>
    public class UploadImageModel: UploadCourseModel
    {
    }
}
