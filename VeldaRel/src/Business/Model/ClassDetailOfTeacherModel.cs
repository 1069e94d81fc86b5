using System;
using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class ClassDetailOfTeacherModel
    {
        public DateTime CreateTime { get; set; }

        public int GradeId { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        public int PersonCount { get; set; }

        public int SchoolStageId { get; set; }

        /// <summary>
        /// Subjects of the class, each as a SubjectInfoModel with Id and Name.
        /// </summary>
        public IList<SubjectInfoModel> SubjectList { get; set; }

        public int TeacherCourseCount { get; set; }
    }
}
