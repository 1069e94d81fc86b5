using VeldaRel.Business.Model;
using VeldaRel.Utils.ImageLoad;

namespace VeldaRel.ViewModel.Class
{
    /// <summary>
    /// 班级列表的一项
    /// </summary>
    public class ClassItemInfos
    {
        /// <summary>
        /// Plain data with no change notice; to show new values, replace the item.
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 班级人数
        /// </summary>
        public int Count { get; set; }

        public ClassTypeCode ClassType { get; set; }

        /// <summary>
        /// 试用剩余天数
        /// </summary>
        public int TrialDays { get; set; }

        public bool Editable { get; set; }

        public string SchoolName { get; set; }

        public ImageTask ImageTask { get; set; }
    }
}
