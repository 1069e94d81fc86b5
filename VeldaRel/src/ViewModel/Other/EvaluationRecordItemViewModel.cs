/*
 * Bindable view model for one course evaluation record: who wrote it, when, for which class, the
 * comment text and its per-type scores. Each property setter raises a change notification, so a
 * view refreshes when any field is replaced.
 */
using System;
using System.Collections.ObjectModel;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Other
{
    public class EvaluationRecordItemViewModel : ViewModelBase
    {
        private string _userName = string.Empty;
        private DateTime _time;
        private string _className = string.Empty;
        private string _comment = string.Empty;
        /// <summary>
        /// Starts as an empty collection, so a record with no score details still binds to an empty
        /// list.
        /// </summary>
        private ObservableCollection<EvaluationItemViewModel> _items = new ObservableCollection<EvaluationItemViewModel>();

        public string UserName
        {
            get { return _userName; }
            set { 
                _userName = value; 
                OnPropertyChanged(()=>UserName);
            }
        }

        public DateTime Time
        {
            get { return _time; }
            set
            {
                _time = value;
                OnPropertyChanged(() => Time);
            }
        }

        public string ClassName
        {
            get { return _className; }
            set { _className = value;
                OnPropertyChanged(() => ClassName);
            }
        }

        public string Comment
        {
            get { return _comment; }
            set { 
                _comment = value;
                OnPropertyChanged(()=>Comment);
            }
        }

        public ObservableCollection<EvaluationItemViewModel> Items
        {
            get { return _items; }
            set { _items = value;
                OnPropertyChanged(()=>Items);   
            }
        }
    }
}
