namespace VeldaRel.Business.Model
{
    /// <summary>
    /// Root addresses sent by the service. The first seven members are public fields and the rest
    /// are properties. Reflection over properties alone, or over fields alone, therefore sees only
    /// part of the set.
    /// </summary>
    public class RootUrlListModel
    {
        public string CourseThumbnailRootUrl;

        public string ClassThumbnailRootUrl;

        public string QuestionThumbnailRootUrl;

        public string CourseRootUrl;

        public string SubjectiveFileUrl;

        public string NotationFileUrl;

        public string StreamMediaRootUrl;

        /// <summary>
        /// 流处理资源地址
        /// </summary>
        public string StreamMediaSrcUrl { get; set; }

        /// <summary>
        /// 流处理地址
        /// </summary>
        public string StreamMediaPlayUrl { get; set; }

        /// <summary>
        /// 大文件服务器地址
        /// </summary>
        public string FileServicesUrl { get; set; }

        /// <summary>
        /// These three properties have no notes of their own. Like everything below the fields,
        /// they are properties.
        /// </summary>
        public string StudentAnswerUrl { get; set; }

        public string QuestionFileUrl { get; set; }

        public string BaiduPlayUrl { get; set; }

        /// <summary>
        /// 充值际登
        /// </summary>
        public string TopUpLoginUrl { get; set; }

        /// <summary>
        /// 学校图片Url
        /// </summary>
        public string SchoolImageUrl { get; set; }

        /// <summary>
        /// 视频硬件附加材料Url
        /// </summary>
        public string CourseExtendFileUrl { get; set; }

        /// <summary>
        /// 备课素材包发布根Url
        /// </summary>
        public string OpenClassUrl { get; set; }

        /// <summary>
        /// 账户授权规则Url
        /// </summary>
        public string AccountAuthenUrl { get; set; }

        /// <summary>
        /// 应用分享图片根URL
        /// </summary>
        public string AppShareUrl { get; set; }

        /// <summary>
        /// 学习方案文件根URL
        /// </summary>
        public string LearnPlanFileUrl { get; set; }

        /// <summary>
        /// 教学设计文件根URL
        /// </summary>
        public string TeachDesignFileUrl { get; set; }

        /// <summary>
        /// 课前或课后活动文件根URL
        /// </summary>
        public string ActivityFileUrl { get; set; }

        /// <summary>
        /// 授权文件存储根目录
        /// </summary>
        public string AuthFileUrl { get; set; }

        /// <summary>
        /// 学情统计文件存储Url
        /// </summary>
        public string LearningStatisticsUrl { get; set; }

        /// <summary>
        /// html5视频卡片地址
        /// </summary>
        public string[] videoCards { get; set; }
    }

    /// <summary> 云窗相关设置 </summary>
    public class PlaySetModel
    {
        /// <summary>
        /// 百度云账户ID
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// 百度云账户AK
        /// </summary>
        public string AK { get; set; }

        /// <summary>
        /// 百度云账户SK
        /// </summary>
        public string SK { get; set; }

        /// <summary>
        /// 百度云账户转码配置Bucket
        /// </summary>
        public string Bucket { get; set; }

        /// <summary>
        /// 百度云媒体库服务地址
        /// </summary>
        public string MediaCloudAPIUrl { get; set; }

        /// <summary>
        /// 百度云存储相关日志服务Url
        /// </summary>
        public string BaiduBOSUrl { get; set; }

        /// <summary>
        /// 转码队列
        /// </summary>
        public string TranscodePipeLine { get; set; }
    }
}
