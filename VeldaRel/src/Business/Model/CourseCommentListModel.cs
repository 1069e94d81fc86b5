using System;
using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class CourseCommentListModel
    {
        public string AccountName { get; set; }

        public string ClassName { get; set; }

        public string Content { get; set; }

        public DateTime CreateTime { get; set; }

        public IList<CourseCommentScoreModel> ScoreDetail { get; set; }
    }
}
