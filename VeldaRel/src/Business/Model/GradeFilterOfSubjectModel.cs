using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    /// <summary>
    /// Grade directly with types, skipping the subject level that GradeFilterModel has.
    /// </summary>
    public class GradeFilterOfSubjectModel
    {
        public int GradeId { get; set; }

        public string GradeName { get; set; }

        public IList<CourseOrQuestionTypeFilterModel> TypeList { get; set; }
    }
}
