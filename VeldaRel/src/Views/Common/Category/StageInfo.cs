using System.Collections.ObjectModel;

namespace VeldaRel.Views.Common.Category
{
    /// <summary>
    /// 学段及其年级
    /// </summary>
    public class StageInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Not created here; stays null until it is assigned.
        /// </summary>
        public ObservableCollection<GradeInfo> Items { get; set; }
    }
}
