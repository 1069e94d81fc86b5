/*
 * Holds one observable subject collection, exposed as the same instance so callers fill or clear
 * it in place, plus a public Loaded flag that starts false.
 */
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;

namespace VeldaRel.SubjectFilter.ViewModel
{
    /// <summary>
    /// 科目列表视图模型
    /// </summary>
    public class SubjectListViewModel : ViewModelBase
    {
        public bool Loaded = false;

        public ObservableCollection<Subject> Subjects { get { return _subjects; } }

        private readonly ObservableCollection<Subject> _subjects = new ObservableCollection<Subject>();
    }
}
