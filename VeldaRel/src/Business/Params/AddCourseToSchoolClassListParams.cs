using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    public class AddCourseToSchoolClassListParams
    {
        public int AccountId { get; set; }

        public IList<ClassPublishTime> ClassTimeList { get; set; }

        public int CourseId { get; set; }
    }
}
