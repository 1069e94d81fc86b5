using System.Collections.ObjectModel;

namespace VeldaRel.ViewModel.Class
{
    /// <summary>
    /// 教师端班级成员列表
    /// </summary>
    public class ClassMembersInTeacherViewModel
    {
        public ObservableCollection<MemberInfos> Items { get; } = new ObservableCollection<MemberInfos>();

        /// <summary>
        /// Clears members; the same collection instance stays bound.
        /// </summary>
        public void Reset()
        {
            Items.Clear();
        }
    }
}
