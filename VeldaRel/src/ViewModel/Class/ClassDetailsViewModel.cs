using System.Collections.Generic;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Class
{
    /// <summary>
    /// 班级详情
    /// </summary>
    public class ClassDetailsViewModel : ViewModelBase
    {
        private string _className;

        public int ClassId { get; set; }

        public string ClassName
        {
            get { return _className; }
            set
            {
                _className = value;
                OnPropertyChanged(() => ClassName);
            }
        }

        public ClassTypeCode ClassType { get; set; }

        /// <summary>
        /// Takes the list reference from the model as given, with no change notice.
        /// </summary>
        public IList<SubjectInfoModel> SubjectList { get; set; }

        public int SchoolStageId { get; set; }

        public int GradeId { get; set; }

        /// <summary>
        /// ClassType is not set here, so the value from the list item stays.
        /// </summary>
        public void SetClassDetailOfTeacherModel(ClassDetailOfTeacherModel model)
        {
            ClassId = model.Id;
            ClassName = model.Name;
            SubjectList = model.SubjectList;
            SchoolStageId = model.SchoolStageId;
            GradeId = model.GradeId;
        }
    }
}
