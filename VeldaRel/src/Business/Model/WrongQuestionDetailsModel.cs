using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Bridger.Course;

namespace VeldaRel.Business.Model
{
    /// <summary>
    /// RightAnswer and Answer are shorts here, while CloudQuestionModel.RightAnswer is an int. A
    /// value above 32767 does not fit a short.
    /// </summary>
    public class WrongQuestionDetailsModel
    {
        /// <summary>
        /// 正确答案
        /// </summary>
        public short RightAnswer { get; set; }

        /// <summary>
        /// 作答答案
        /// </summary>
        public short Answer { get; set; }

        /// <summary>
        ///  图片文件
        /// </summary>
        public string PicUrl { get; set; }

        /// <summary>
        /// 课程名称
        /// </summary>
        public string CourseName { get; set; }

        /// <summary>
        /// 课程类型
        /// </summary>
        public DradarelCourseContentType Type { get; set; }

        /// <summary>
        /// GUID
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// 作答文件
        /// </summary>
        public string AnswerFile { get; set; }

        /// <summary>
        /// Subjective answers are tracked by their own Guid and version, separate from the question
        /// Guid above.
        /// </summary>
        public string SubjectiveGuid { get; set; }

        public long SubjectiveVersion { get; set; }

        /// <summary>
        /// 批注文件路径列表
        /// </summary>
        public IList<NotationFileInfoModel> NotationUrlList { get; set; }

        /// <summary>
        /// 批注总分
        /// </summary>
        public int Score { get; set; }

        /// <summary>
        /// 试题类别
        /// </summary>
        public QuestionType QuestionType { get; set; }

        /// <summary>
        /// 听写题右侧答案
        /// </summary>
        public string RightListenListStr { get; set; }

        /// <summary>
        /// 听写题左侧答案
        /// </summary>
        public string ListenListStr { get; set; }
    }
}
