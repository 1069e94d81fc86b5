using System.Collections.ObjectModel;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Class
{
    /// <summary>
    /// 学生端班级详情与科目列表
    /// </summary>
    public class ClassDetailsInStudentViewModel : ViewModelBase
    {
        /// <summary>
        /// Name, StartDate, Count, GradeName and CanActivity notify the view on change.
        /// </summary>
        private string _name;
        private string _startDate;
        private int _count;
        private string _gradeName;
        private bool _canActivity;

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(() => Name); }
        }

        public string StartDate
        {
            get { return _startDate; }
            set { _startDate = value; OnPropertyChanged(() => StartDate); }
        }

        /// <summary>
        /// 班级人数
        /// </summary>
        public int Count
        {
            get { return _count; }
            set { _count = value; OnPropertyChanged(() => Count); }
        }

        public string GradeName
        {
            get { return _gradeName; }
            set { _gradeName = value; OnPropertyChanged(() => GradeName); }
        }

        /// <summary>
        /// 能否参加课堂检测
        /// </summary>
        public bool CanActivity
        {
            get { return _canActivity; }
            set { _canActivity = value; OnPropertyChanged(() => CanActivity); }
        }

        /// <summary>
        /// GradeId, IsSelectGrade, PayType and ClassType raise no change notice, so set them before
        /// the view reads them.
        /// </summary>
        public int GradeId { get; set; }

        public bool IsSelectGrade { get; set; }

        public PaymentType PayType { get; set; }

        public ClassTypeCode ClassType { get; set; }

        public ObservableCollection<SubjectInfos> Items { get; } = new ObservableCollection<SubjectInfos>();

        /// <summary>
        /// Empties the subjects only; the class details remain.
        /// </summary>
        public void ResetSubjectList()
        {
            Items.Clear();
        }

        /// <summary>
        /// Clears only the displayed details, GradeId and subjects. CanActivity, IsSelectGrade,
        /// PayType and ClassType keep their values until set again.
        /// </summary>
        public void Reset()
        {
            Name = null;
            StartDate = null;
            Count = 0;
            GradeName = null;
            GradeId = 0;
            ResetSubjectList();
        }
    }
}
