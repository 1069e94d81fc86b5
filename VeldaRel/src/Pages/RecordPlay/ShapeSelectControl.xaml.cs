/*
 * Shape picker panel that lists every graphics directory twice, as filled and as hollow shapes, in
 * the whiteboard's current shape colour, and raises InsertShape when one is picked. Show stores
 * the WhiteboardInfo and calls Init. Init covers the panel with a loading indicator and defers
 * building the lists to the dispatcher at Background priority. Picking a new colour follows the
 * same deferred path and writes the colour back into the info. The two list view models are built
 * once and only recoloured on later loads, and a press outside the content raises InsertShape with
 * null.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


using System.Windows.Threading;

using VeldaRel.Bridger;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Service;


namespace VeldaRel.Pages.RecordPlay
{
    /// <summary>
    /// ShapeSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class ShapeSelectControl : UserControl
    {

        #region Private Member Variable
        /// <summary>
        /// Created on the first LoadShape that gets a directory list and reused afterwards; later
        /// loads only recolour their items, so the set of shapes is fixed after that first load.
        /// </summary>
        private WhiteboardShapeListViewModel _solidShapeListViewModel;
        private WhiteboardShapeListViewModel _hollowShapeListViewModel;

        /// <summary>
        /// Kept so that a colour picked later can be stored in its ShapeColor.
        /// </summary>
        private WhiteboardInfo _info;
        #endregion // end Priavte Member Variable

        #region Init Interface

        public ShapeSelectControl()
        {
            InitializeComponent();
        }

        public void Show(WhiteboardInfo info, Pages.Whiteboard.WhiteboardMode mode)
        {
            _info = info;
            Init(_info.ShapeColor, mode);
        }

        /// <summary>
        /// BeginLoad runs first and the work is queued at Background priority, below rendering, so
        /// the loading indicator can appear before the thumbnails are recoloured; EndLoad runs at
        /// the end of the queued action.
        /// </summary>
        private void PenColorSelector_OnSelectColor(DradarelPenColor color)
        {
            BeginLoad();

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _info.ShapeColor = color;
                // PenColors is indexed by the enum value, so its order must follow DradarelPenColor.
                LoadShape(SiteConst.PenColors[(int) color]);

                EndLoad();
            }));


        }


        private void Init(DradarelPenColor color, Whiteboard.WhiteboardMode mode)
        {
            BeginLoad();
            // Answer mode is given to the colour selector before its colour is configured.
            PenColorSelector.IsAnswerMode = mode == Whiteboard.WhiteboardMode.Answer;
            PenColorSelector.ConfigPenColor(color);

            // Both lists stay empty while loading; LoadShape assigns their sources again.
            SolidShapeListBox.ItemsSource = null;
            HollowShapeListBox.ItemsSource = null;

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(()=>
                                                                                      {
                                                                                          // EndLoad follows LoadShape even when LoadShape
                                                                                          // returns early after a failed directory fetch, so
                                                                                          // the panel is re-enabled in that case too.
                                                                                          LoadShape(SiteConst.PenColors[(int)color]);
                                                                                          EndLoad();
                                                                                      }));
        }


        private void LoadShape(DradarelRGB24 color)
        {
            // On null a toast is shown and the lists keep their current source, which is none
            // after Init cleared them.
            var dirs = GraphicsDirectoryItemManager.GetDirList();
            if (dirs == null)
            {
                Common.Toaster.Toast("获取底层形状出错。");
                return;
            }

            // First load: one filled shape per directory, each given the colour and its thumbnail
            // via UpdateThumbnail before it is added.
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
            }
            else
            {
                // Later loads keep the existing shapes and pass the new colour with true, matching
                // Fill; directories fetched now are not added.
                foreach (var shape in _solidShapeListViewModel.Items)
                {
                    shape.SetColor(color, true);
                }
            }

            // Reassigned on every load because Init clears it beforehand.
            SolidShapeListBox.ItemsSource = _solidShapeListViewModel.Items;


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
            }
            else
            {
                foreach (var shape in _hollowShapeListViewModel.Items)
                {
                    // false here matches Fill on the hollow shapes.
                    shape.SetColor(color, false);
                }
            }
            HollowShapeListBox.ItemsSource = _hollowShapeListViewModel.Items;
            
        }

        #endregion // end Init Interface

        /// <summary>
        /// Disables the content while loading so no shape can be picked during a rebuild.
        /// </summary>
        private void BeginLoad()
        {
            ContentBorder.IsEnabled = false;
            LoadingWaiting.Visibility = Visibility.Visible;
        }

        private void EndLoad()
        {
            ContentBorder.IsEnabled = true;
            LoadingWaiting.Visibility = Visibility.Collapsed;
        }

        #region SolidShapeListBox;

        /// <summary>
        /// Raises InsertShape with the picked shape, then sets SelectedIndex to -1 so the same
        /// shape can be picked again. That reset re-enters this handler with no selection, and the
        /// null check stops it.
        /// </summary>
        private void SolidShapeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var shape = ((ListBox) sender).SelectedItem;
            if (shape == null)
                return ;
            OnInsertShape((WhiteboardShape)shape);
            ((ListBox) sender).SelectedIndex = -1;
        }

        #endregion // end SolidShapePanel

        #region HollowShapeListBox

        private void HollowShapeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            var shape = ((ListBox)sender).SelectedItem;
            if (shape == null)
                return;
            OnInsertShape((WhiteboardShape)shape);
            ((ListBox)sender).SelectedIndex = -1;
        }

        #endregion // end HollowShapePanel

        #region Event


        public event InsertShapeEventHandle InsertShape;
        protected virtual void OnInsertShape(WhiteboardShape shape)
        {
            var handle = InsertShape;
            if (handle != null) handle(shape);
        }



        /// <summary>
        /// A press on the outer area raises InsertShape with null instead of a shape.
        /// </summary>
        private void Whole_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnInsertShape(null);
        }

        private void Whole_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            OnInsertShape(null);
        }

        /// <summary>
        /// Marking presses inside the content as handled stops them from bubbling on, so they don't
        /// reach the outer area's handlers where those sit on an enclosing element.
        /// </summary>
        private void Content_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void Content_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }

        #endregion // end Event
    }
}
