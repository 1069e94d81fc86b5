using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    public class AddCourseToClassListParams
    {
        public IList<ClassPublishTime> ClassTimeList { get; set; }

        public int CourseId { get; set; }
    }
}
