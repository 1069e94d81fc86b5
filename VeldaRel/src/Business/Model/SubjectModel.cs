/*
 * Subject data carriers: an id-name pair, a detail form adding creation time and description, and
 * a teacher's subject list with an int default-open flag.
 */
using System;
using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class SubjectInfoModel
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class SubjectListDetailModel : SubjectInfoModel
    {
        public DateTime CreateTime { get; set; }

        public string Description { get; set; }
    }

    public class TeacherSubjectListModel
    {
        public IList<SubjectInfoModel> TeacherSubjectList { get; set; }

        /// <summary>
        /// 是否默认打开模式
        /// </summary>
        public int IsDefaultOpen { get; set; }
    }
}
