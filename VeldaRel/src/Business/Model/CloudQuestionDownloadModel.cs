/*
 * Data carrier for a downloadable cloud question: Guid and FileName, two long version numbers, and
 * stage, grade and subject ids, on top of whatever BaseModel holds.
 */
namespace VeldaRel.Business.Model
{
    public class CloudQuestionDownloadModel : BaseModel
    {
        public string Guid { get; set; }

        public string FileName { get; set; }

        public long Version { get; set; }

        public int SchoolStageId { get; set; }

        public int GradeId { get; set; }

        public int SubjectId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 题目题干附加材料版本号
        /// </summary>
        public long InfoVersion { get; set; }

        /// <summary>
        /// 右侧答案
        /// </summary>
        public string RightListenListStr { get; set; }
    }
}
