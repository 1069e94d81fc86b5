using System;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 发布列表中的班级及其发布时间
    /// </summary>
    public class PublishClassInfosViewModel : ViewModelBase
    {
        /// <summary>
        /// Fixed classes keep their original time; newly added ones get the local time when added.
        /// </summary>
        private DateTime _publishTime;

        public int Id { get; set; }

        public string Name { get; set; }

        public DateTime PublishTime
        {
            get { return _publishTime; }
            set { _publishTime = value; OnPropertyChanged(() => PublishTime); }
        }
    }
}
