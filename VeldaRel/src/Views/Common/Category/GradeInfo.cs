using System.Collections.ObjectModel;
using VeldaRel.Business.Model;

namespace VeldaRel.Views.Common.Category
{
    /// <summary>
    /// 年级及其学科
    /// </summary>
    public class GradeInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Not created here; stays null until it is assigned.
        /// </summary>
        public ObservableCollection<SubjectInfoModel> Items { get; set; }
    }
}
