using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class CloudCourseInfoModel
    {
        public long ContentVersion { get; set; }

        public int CourseId { get; set; }

        /// <summary>
        /// Ids only; the questions that remain are listed by guid and version in QuestionGuidList.
        /// </summary>
        public IList<int> DeleQuestionIdList { get; set; }

        public long ExtendVersion { get; set; }

        public long InfoVersion { get; set; }

        public IList<QuestionVersionInfoModel> QuestionGuidList { get; set; }
    }
}
