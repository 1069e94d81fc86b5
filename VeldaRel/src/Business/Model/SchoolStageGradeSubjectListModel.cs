using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class SchoolStageGradeSubjectListModel
    {
        public IList<GradeModel> GradeList { get; set; }

        public IList<SchoolModel> SchoolList { get; set; }

        public IList<SchoolStageModel> SchoolStageList { get; set; }

        public IList<SubjectInfoModel> SubjectList { get; set; }
    }
}
