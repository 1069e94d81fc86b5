using VeldaRel.Bridger.Course;
namespace VeldaRel.Views.Common.Play {

    /// <summary>
    /// 一个课程对应的播放信息
    /// </summary>
    public class CoursePlayInfo {
        /// <summary>
        /// 播放类型
        /// </summary>
        public PlayType PlayType { get; set; }

        /// <summary>
        /// 课程内容类型
        /// </summary>
        public DradarelCourseContentType ContentType { get; set; }

        /// <summary>
        /// 课程名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 课程
        /// </summary>
        public DradarelCourse Course { get; set; }

        /// <summary>
        /// 见面课静态课程的课程ID
        /// </summary>
        public int ClassId { get; set; }

        /// <summary>
        /// 照片课程ID
        /// </summary>
        public int CourseId { get; set; }

        /// <summary>
        /// 课程Id
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// 是否是新课
        /// </summary>
        public bool IsNewCourse { get; set; }

        /// <summary>
        /// 是否需要观看记录
        /// </summary>
        public bool NeedWatchLog { get; set; }

        /// <summary>
        /// 内容版本
        /// </summary>
        public int ContentVersion { get; set; }

        /// <summary>
        /// 播放地址
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 是否是课件的相关课
        /// </summary>
        public bool IsRelatedCourse { get; set; }

        /// <summary>
        /// 是否需要点评
        /// </summary>
        public bool NeedComment { get; set; }

        /// <summary>
        /// 是否需要显示习题
        /// </summary>
        public bool ShowQuestions { get; set; }

        /// <summary>
        /// 习题数量
        /// </summary>
        public int QuestionCount { get; set; }

        /// <summary>
        /// 是否已经作答
        /// </summary>
        public bool Answered { get; set; }

        /// <summary>
        /// 是否是预览
        /// </summary>
        public bool IsPreview { get; set; }

        /// <summary>
        /// 复位
        /// </summary>
        public void Reset() {
            // Returns the object to its defaults for reuse: local playback, Dradarel content, zero ids
            // and versions, and all flags false.
            PlayType = PlayType.Local;
            ContentType = DradarelCourseContentType.Dradarel;
            // Strings are reset to empty rather than null, so Name, Guid and Url read as non-null
            // after Reset.
            Name = string.Empty;
            // Drops the reference to the previous DradarelCourse.
            Course = null;
            ClassId = 0;
            CourseId = 0;
            Guid = string.Empty;
            IsNewCourse = false;
            NeedWatchLog = false;
            ContentVersion = 0;
            Url = string.Empty;
            IsRelatedCourse = false;
            NeedComment = false;
            ShowQuestions = false;
            QuestionCount = 0;
            Answered = false;
            IsPreview = false;
        }
    }
}
