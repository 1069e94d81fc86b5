using System.Collections.ObjectModel;

namespace VeldaRel.Business.ViewModel
{
    /// <summary>
    /// 用户指南列表；Loaded 表示列表已完整取回
    /// </summary>
    public class GuideViewModel
    {
        /// <summary>
        /// Readonly instance, so bindings to Items survive Reset.
        /// </summary>
        private readonly ObservableCollection<GuideInfo> _items = new ObservableCollection<GuideInfo>();

        public ObservableCollection<GuideInfo> Items
        {
            get { return _items; }
        }

        public bool Loaded { get; set; }

        /// <summary>
        /// Clears the items only; Loaded keeps its value until the caller sets it.
        /// </summary>
        public void Reset()
        {
            _items.Clear();
        }
    }
}
