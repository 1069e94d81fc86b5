/*
 * Two data carriers for cloud questions. CloudQuestionModel describes one question with its
 * teacher, course, file, version and QuestionType. QuestionVersionInfoModel pairs a question's id
 * and Guid with its question and extra-info versions plus an IsHave flag.
 */
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Model
{
    public class CloudQuestionModel : BaseModel
    {
        public int RightAnswer { get; set; }

        public int TeacherId { get; set; }

        public int CourseId { get; set; }

        public string Guid { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// A long, like Version and InfoVersion in QuestionVersionInfoModel, so the values compare
        /// directly.
        /// </summary>
        public long Version { get; set; }

        public QuestionType QuestionType { get; set; }

        /// <summary>
        /// 右侧答案
        /// </summary>
        public string RightListenListStr { get; set; }
    }

    /// <summary> 问题版本信息 </summary>
    public class QuestionVersionInfoModel
    {
        /// <summary>
        /// 试题ID
        /// </summary>
        public int QuestionId { get; set; }

        /// <summary>
        /// 试题GUID
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// 试题版本
        /// </summary>
        public long Version { get; set; }

        /// <summary>
        /// 附加信息版本
        /// </summary>
        public long InfoVersion { get; set; }

        /// <summary>
        /// 是否存在
        /// </summary>
        public bool IsHave { get; set; }
    }
}
