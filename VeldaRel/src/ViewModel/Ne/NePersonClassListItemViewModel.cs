using System.Collections.ObjectModel;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Ne
{
    /// <summary>
    /// 班级群及其成员；IsExtend 控制成员列表展开。
    /// </summary>
    public class NePersonClassListItemViewModel : ViewModelBase
    {
        private bool _isExtend;

        public int ClassId { get; set; }

        public string ClassName { get; set; }

        public string GroupId { get; set; }

        public string NeSign { get; set; }

        /// <summary>
        /// Member rows, filled by the caller and shown when IsExtend is true.
        /// </summary>
        public ObservableCollection<NePresonListItemViewModel> Items { get; } = new ObservableCollection<NePresonListItemViewModel>();

        /// <summary>
        /// IsExtend is the only property that notifies, so only expand and collapse redraw. The
        /// other fields stay fixed after the row is built.
        /// </summary>
        public bool IsExtend
        {
            get { return _isExtend; }
            set
            {
                _isExtend = value;
                OnPropertyChanged(() => IsExtend);
            }
        }
    }
}
