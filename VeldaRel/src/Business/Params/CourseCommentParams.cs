using System.Collections.Generic;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Comment submission. ScoreDetail is null unless assigned, so readers must check it before
    /// iterating.
    /// </summary>
    public class CourseCommentParams
    {
        public int AccountId { get; set; }

        public string Content { get; set; }

        public int CourseId { get; set; }

        public IList<CourseCommentScoreModel> ScoreDetail { get; set; }

        public int SourceCode { get; set; }

        public int TypeCode { get; set; }
    }
}
