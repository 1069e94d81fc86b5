/*
 * View model for one subject with an integer id and a name that starts as an empty string. Each
 * setter stores the value and raises a change notification for that property, so bound views
 * refresh.
 */
using Telerik.Windows.Controls;

namespace VeldaRel.SubjectFilter.ViewModel
{
    /// <summary>
    /// 科目视图模型
    /// </summary>
    public class Subject : ViewModelBase
    {
        private int _id;
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged(() => Id);
            }
        }

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(()=>Name);
            }
        }
    }
}
