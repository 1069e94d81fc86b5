using VeldaRel.Bridger.Activity;
using VeldaRel.Business.Enum;

namespace VeldaRel.ViewModel.Activity
{
    /// <summary>
    /// 活动记录列表的一项：本地记录带活动本身，云端记录只有 Id
    /// </summary>
    public class ActivityItemViewModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public TestActivitySourceType SourceType { get; set; }

        /// <summary>
        /// Set only for local records. Id is set only for cloud records.
        /// </summary>
        public DradarelActivity Activity { get; set; }
    }
}
