/*
 * In-place panel that lists solid and hollow whiteboard shapes in the current shape color, with a
 * color selector that recolors them. Show stores the WhiteboardInfo and starts a load. Every load
 * disables the content and shows a waiting indicator, does the shape work in a Background-priority
 * dispatcher callback, and then re-enables the content. The two shape view models are fetched once
 * and recolored in place afterwards. Picking a shape raises InsertShape with that shape, and a
 * press outside the content raises InsertShape with null.
 */
using System.Windows.Controls;
using VeldaRel.Business.ViewModel.Whiteboard;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.Other;
using VeldaRel.Common.Const;
using VeldaRel.Component.Control;
using VeldaRel.Component.Waiting;
using VeldaRel.Views.Common.Whiteboard;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// ShapeSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class ShapeSelectControl : UserControl
    {
        private WhiteboardShapeListViewModel _solidShapeListViewModel;
        private WhiteboardShapeListViewModel _hollowShapeListViewModel;

        /// <summary>
        /// Assigned by Show; a color pick writes the new color back into it through ShapeColor.
        /// </summary>
        private WhiteboardInfo _info;

        public ShapeSelectControl()
        {
            InitializeComponent();
        }

        public void Show(WhiteboardInfo info, WhiteboardMode mode)
        {
            _info = info;
            Init(_info.ShapeColor, mode);
        }

        /// <summary>
        /// Expects Show to have run first, because the deferred callback writes to _info.
        /// </summary>
        private void PenColorSelector_OnSelectColor(DradarelPenColor color)
        {
            BeginLoad();
            // Background priority is below the dispatcher's render priority, so the disabled
            // content and the waiting indicator can be drawn before the shape loading runs.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new System.Action(() =>
                {
                    _info.ShapeColor = color;
                    // The enum's integer value indexes SiteConst.PenColors to get the RGB color
                    // applied to the shapes.
                    LoadShape(SiteConst.PenColors[(int)color]);
                    EndLoad();
                }));
        }

        private void Init(DradarelPenColor color, WhiteboardMode mode)
        {
            BeginLoad();
            PenColorSelector.IsAnswerMode = mode == WhiteboardMode.Answer;
            PenColorSelector.ConfigPenColor(color);
            // Clearing both sources first keeps the lists empty while loading, and they stay empty
            // if the first fetch fails.
            SolidShapeListBox.ItemsSource = null;
            HollowShapeListBox.ItemsSource = null;
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new System.Action(() =>
                {
                    LoadShape(SiteConst.PenColors[(int)color]);
                    EndLoad();
                }));
        }
        private void LoadShape(DradarelRgb24 color)
        {
            // A failed solid load does not stop the hollow load, and the callers run EndLoad after
            // both either way.
            LoadSolidShape(color);
            LoadHollowShape(color);
        }

        /// <summary>
        /// 加载实形状
        /// </summary>
        /// <param name="color"></param>
        private void LoadSolidShape(DradarelRgb24 color)
        {
            // After a failed fetch the field stays null, so the next load tries the fetch again.
            // Once the view model is cached, later loads only recolor its existing items, passing
            // true for the solid set.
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
            // Same caching as the solid set, with false selecting the hollow shapes for both the
            // fetch and SetColor.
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

        private void BeginLoad()
        {
            // Disabling the content blocks further picks and color changes until EndLoad runs.
            ContentBorder.IsEnabled = false;
            LoadingWaiting.Visibility = System.Windows.Visibility.Visible;
        }

        private void EndLoad()
        {
            ContentBorder.IsEnabled = true;
            LoadingWaiting.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void SolidShapeListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 after the insert raises SelectionChanged again with no
            // selected item, which the null check ignores; it also lets the same shape be picked
            // again.
            var obj = ((System.Windows.Controls.ListBox)sender).SelectedItem;
            if (obj == null) return;
            OnInsertShape((WhiteboardShape)obj);
            ((System.Windows.Controls.ListBox)sender).SelectedIndex = -1;
        }

        private void HollowShapeListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var obj = ((System.Windows.Controls.ListBox)sender).SelectedItem;
            if (obj == null) return;
            OnInsertShape((WhiteboardShape)obj);
            ((System.Windows.Controls.ListBox)sender).SelectedIndex = -1;
        }

        #region 事件
        public event InsertShapeEventHandle InsertShape;
        protected virtual void OnInsertShape(WhiteboardShape shape)
        {
            var handle = this.InsertShape;
            if (handle != null)
            {
                handle(shape);
            }
        }
        #endregion

        private void Whole_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A press on the outer area raises InsertShape with null, so subscribers must accept a
            // null shape.
            OnInsertShape(null);
        }
        private void Whole_OnStylusDown(object sender, System.Windows.Input.StylusDownEventArgs e)
        {
            OnInsertShape(null);
        }

        private void Content_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from bubbling further, so a Whole_ handler on an
            // enclosing element does not treat a press inside the content as one outside it.
            e.Handled = true;
        }
        private void Content_OnStylusDown(object sender, System.Windows.Input.StylusDownEventArgs e)
        {
            e.Handled = true;
        }
    }
}
