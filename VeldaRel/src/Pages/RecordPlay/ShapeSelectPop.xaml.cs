/*
 * Popup version of the shape picker. Show(color) builds or recolours the filled and hollow shape
 * lists from the graphics directories, then shows the popup. The lists are built synchronously on
 * first use and bound to their list boxes only then; later calls recolour the existing items in
 * place. Picking a shape clears the selection, hides the popup and raises InsertShape with that
 * shape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Drawing;
using System.Windows.Threading;


using System.Windows.Resources;

using VeldaRel.Bridger;
using VeldaRel.Business.BridgeProxy;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Service;


namespace VeldaRel.Pages.RecordPlay
{
    /// <summary>
    /// ShapeSelectPop.xaml 的交互逻辑
    /// </summary>
    public partial class ShapeSelectPop : Control.PopUserControl
    {

        #region Private Member Variable
        private WhiteboardShapeListViewModel _solidShapeListViewModel;
        private WhiteboardShapeListViewModel _hollowShapeListViewModel;
        #endregion // end Priavte Member Variable

        #region Init Interface

        public ShapeSelectPop()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Show runs even when Init returns early after a failed directory fetch, leaving the lists
        /// as they were.
        /// </summary>
        public void Show(DradarelRGB24 color)
        {
            Init(color);
            Show();
        }

        

        private void Init(DradarelRGB24 color)
        {
            // Unlike the panel version, there is no loading indicator and no dispatcher deferral,
            // so the thumbnails are built before the popup is shown.
            var dirs = GraphicsDirectoryItemManager.GetDirList();
            if (dirs == null)
            {
                Common.Toaster.Toast("获取底层形状出错。");
                return;
            }

            if (_solidShapeListViewModel == null)
            {
                _solidShapeListViewModel = new WhiteboardShapeListViewModel();

                foreach (var graphicsDirectory in dirs)
                {
                    var shape = new WhiteboardShape
                                    {
                                        Fill = true,
                                        Color = color,
                                        Graphics = graphicsDirectory
                                    };
                    shape.UpdateThumbnail();
                    _solidShapeListViewModel.Items.Add(shape);
                }
                // ItemsSource is bound only when the list is first built; later recolouring relies
                // on this same collection staying bound.
                SolidShapeListBox.ItemsSource = _solidShapeListViewModel.Items;
            }
            else
            {
                foreach (var shape in _solidShapeListViewModel.Items)
                {
                    // The second argument matches Fill, true for these solid items.
                    shape.SetColor(color, true);
                }
            }


            if (_hollowShapeListViewModel == null)
            {
                _hollowShapeListViewModel = new WhiteboardShapeListViewModel();

                foreach (var graphicsDirectory in dirs)
                {
                    var shape = new WhiteboardShape()
                    {
                        Fill = false,
                        Color = color,
                        Graphics = graphicsDirectory
                    };
                    shape.UpdateThumbnail();
                    _hollowShapeListViewModel.Items.Add(shape);
                }
                HollowShapeListBox.ItemsSource = _hollowShapeListViewModel.Items;
            }
            else
            {
                foreach (var shape in _hollowShapeListViewModel.Items)
                {
                    shape.SetColor(color, false);
                }
            }
        }

        #endregion // end Init Interface

        #region SolidShapeListBox;

        /// <summary>
        /// Clearing SelectedItem re-enters this handler with no selection, which the null check
        /// stops, and lets the same shape be picked again. The popup hides before InsertShape is
        /// raised.
        /// </summary>
        private void SolidShapeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var shape = ((ListBox) sender).SelectedItem;
            if (shape == null)
                return ;
            ((ListBox) sender).SelectedItem = null;
            Hide();
            OnInsertShape((WhiteboardShape)shape);
        }

        #endregion // end SolidShapePanel

        #region HollowShapeListBox

        private void HollowShapeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            var shape = ((ListBox)sender).SelectedItem;
            if (shape == null)
                return;
            ((ListBox)sender).SelectedItem = null;
            Hide();
            OnInsertShape((WhiteboardShape)shape);
        }

        #endregion // end HollowShapePanel

        #region Event


        public event InsertShapeEventHandle InsertShape;
        /// <summary>
        /// The delegate is copied to a local before the null check; with no subscribers nothing
        /// happens.
        /// </summary>
        protected virtual void OnInsertShape(WhiteboardShape shape)
        {
            var handle = InsertShape;
            if (handle != null) handle(shape);
        }



        #endregion // end Event
    }
}
