/*
 * Carries what is needed to open one course for playback: play mode, content type, class and
 * course identifiers, guid, content version, online URL, the opened course object and several
 * flags. Reset puts every one of these fields back to a fixed default, so one instance can be
 * reused between plays.
 */
using VeldaRel.Bridger;

namespace VeldaRel.Pages.RecordPlay
{
    /// <summary>
    /// 视频播放信息
    /// </summary>
    public class CoursePlayInfo
    {
        /// <summary>播放方式</summary>
        public PlayType PlayType;

        /// <summary> 课件类型 </summary>
        public DradarelCourseContentType ContentType;

        /// <summary>课程名称</summary>
        public string Name;

        /// <summary>班级ID</summary>
        public int ClassId;

        /// <summary>课程ID</summary>
        public int CourseId;

        /// <summary>课程的guid</summary>
        public string Guid;

        /// <summary>内容版本号</summary>
        public int ContentVersion;

        /// <summary>在线播放地址</summary>
        public string Url;

        /// <summary>是否是关联课件</summary>
        public bool IsRelatedCourse;

        /// <summary>
        /// 是否需要判题
        /// </summary>
        public bool NeedComment;

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            PlayType = PlayType.Local;
            ContentType = DradarelCourseContentType.Dradarel;
            // Strings reset to empty rather than null. A newly constructed instance has null Name,
            // Guid and Url until Reset is called.
            Name = string.Empty;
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
        }

        /// <summary>打开的课件</summary>
        public DradarelCourse Course = null;

        /// <summary>
        /// 是否是最新课件
        /// </summary>
        public bool IsNewCourse = false;

        /// <summary>
        /// 需要看课的记录
        /// </summary>
        public bool NeedWatchLog = false;
    }

}
