using System.Collections.ObjectModel;
using VeldaRel.Views.Common;

namespace VeldaRel.Business.ViewModel.Whiteboard
{
    /// <summary>
    /// 形状选择列表（实心或空心一组）
    /// </summary>
    public class WhiteboardShapeListViewModel
    {
        public ObservableCollection<WhiteboardShape> Items { get; } = new ObservableCollection<WhiteboardShape>();
    }
}
