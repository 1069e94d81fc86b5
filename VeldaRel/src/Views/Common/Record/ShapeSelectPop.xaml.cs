/*
 * Popup version of the shape picker. Show(color) builds the solid and hollow shape lists in that
 * color synchronously and then shows the popup. Both view models are fetched on the first
 * successful load and recolored in place after that. Choosing a shape hides the popup, raises
 * InsertShape with that shape and clears the selection.
 */
using System.Windows.Controls;
using VeldaRel.Business.ViewModel.Whiteboard;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// ShapeSelectPop.xaml 的交互逻辑
    /// </summary>
    public partial class ShapeSelectPop
    {
        private WhiteboardShapeListViewModel _solidShapeListViewModel;
        private WhiteboardShapeListViewModel _hollowShapeListViewModel;

        public ShapeSelectPop()
        {
            InitializeComponent();
        }

        /// <summary>
        /// There is no loading indicator here: the shape lists are built on the calling thread
        /// before the popup appears.
        /// </summary>
        public void Show(DradarelRgb24 color)
        {
            Init(color);
            Show();
        }
        /// <summary>
        /// The hollow load runs even if the solid load failed. A failure leaves the matching list
        /// with whatever source it already had.
        /// </summary>
        private void Init(DradarelRgb24 color)
        {
            LoadSolidShape(color);
            LoadHollowShape(color);
        }

        /// <summary>
        /// 加载实形状
        /// </summary>
        /// <param name="color"></param>
        private void LoadSolidShape(DradarelRgb24 color)
        {
            // A null field means no fetch has succeeded yet, so a failure is retried on the next
            // Show. The value true selects the solid set, both for the fetch and for SetColor.
            if (_solidShapeListViewModel == null)
            {
                var vm = DradarelGraphicsDirectoryManager.Instance().GetShapeListViewModel(color, true);
                if (vm == null)
                {
                    Toaster.Toast("获取底层形状出错。");
                    return;
                }

                _solidShapeListViewModel = vm;
            }
            else
            {
                foreach (var shape in _solidShapeListViewModel.Items)
                {
                    shape.SetColor(color, true);
                }
            }

            SolidShapeListBox.ItemsSource = _solidShapeListViewModel.Items;
        }
        /// <summary>
        /// 加载空心形状
        /// </summary>
        /// <param name="color"></param>
        private void LoadHollowShape(DradarelRgb24 color)
        {
            // Same pattern as the solid set, with false selecting the hollow shapes.
            if (_hollowShapeListViewModel == null)
            {
                var vm = DradarelGraphicsDirectoryManager.Instance().GetShapeListViewModel(color, false);
                if (vm == null)
                {
                    Toaster.Toast("获取底层形状出错。");
                    return;
                }

                _hollowShapeListViewModel = vm;
            }
            else
            {
                foreach (var shape in _hollowShapeListViewModel.Items)
                {
                    shape.SetColor(color, false);
                }
            }

            HollowShapeListBox.ItemsSource = _hollowShapeListViewModel.Items;
        }

        private void SolidShapeListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var obj = ((System.Windows.Controls.ListBox)sender).SelectedItem;
            // Selection is cleared after the insert, so picking the same shape again raises the
            // event.
            if (obj == null) return;
            // The popup is hidden before subscribers handle the insert.
            Hide();
            OnInsertShape((WhiteboardShape)obj);
            ((System.Windows.Controls.ListBox)sender).SelectedItem = null;
        }

        private void HollowShapeListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var obj = ((System.Windows.Controls.ListBox)sender).SelectedItem;
            if (obj == null ) return;
            Hide();
            OnInsertShape((WhiteboardShape)obj);
            ((System.Windows.Controls.ListBox)sender).SelectedItem = null;
        }

        #region 添加形状事件
        public event InsertShapeEventHandle InsertShape;
        /// <summary>
        /// Here InsertShape is only raised with a selected shape, never with null as in the
        /// in-place control.
        /// </summary>
        protected virtual void OnInsertShape(WhiteboardShape shape)
        {
            var handle = this.InsertShape;
            if (handle != null)
            {
                handle(shape);
            }
        }
        #endregion
    }
}
