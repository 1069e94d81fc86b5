/*
 * Plain data carriers for schools. There is an id-name pair, a school bundled with its stage and
 * grade lists, a class linked to its school by id and name, and a list/detail pair built on
 * BaseModel.
 */
using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class SchoolModel {

        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class SchoolStageGradeModel
    {
        public SchoolModel School { get; set; }

        public IList<SchoolStageModel> SchoolStageList { get; set; }

        public IList<GradeModel> GradeList { get; set; }
    }

    public class SchoolClassModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int SchoolId { get; set; }

        public string SchoolName { get; set; }
    }

    public class SchoolDetailModel : SchoolListModel
    {
        public string Description { get; set; }
    }

    public class SchoolListModel : BaseModel
    {
        public string Name { get; set; }
    }
}
