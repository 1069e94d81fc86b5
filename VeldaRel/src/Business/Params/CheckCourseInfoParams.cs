using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    public class CheckCourseInfoParams
    {
        public string Guid { get; set; }

        public IList<string> QuestionGuidList { get; set; }

        public int TeacherId { get; set; }
    }
}
