using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using VeldaRel.Business.Enum;
using VeldaRel.Component.Control;

namespace VeldaRel.Component.IncrementalViewer
{
    /// <summary>
    /// A paged list: scrolling past the top asks for a Refresh, reaching the bottom asks for the
    /// next page (Increase), both through LoadActionHandle. One request runs at a time; the owner
    /// ends it with Notify, and AllLoaded stops Increase until Reset. The items show in
    /// IncreaseListBox, bound to the DataContext's Items unless ItemsSource is set; other Content
    /// may take its place.
    /// </summary>
    public class IncrementalViewer : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            ItemsControl.ItemsSourceProperty.AddOwner(typeof(IncrementalViewer),
                new FrameworkPropertyMetadata(null, (d, e) => ((IncrementalViewer)d).IncreaseListBox.ItemsSource = (System.Collections.IEnumerable)e.NewValue));

        public static readonly DependencyProperty ItemTemplateProperty =
            ItemsControl.ItemTemplateProperty.AddOwner(typeof(IncrementalViewer),
                new FrameworkPropertyMetadata(null, (d, e) => ((IncrementalViewer)d).IncreaseListBox.ItemTemplate = (DataTemplate)e.NewValue));

        private ScrollViewer _scrollViewer;
        private bool _loading;
        private bool _allLoaded;

        public event LoadActionHandleEventHandle LoadActionHandle;
        public event ClickItemEventHandle ClickItemChanged;
        public event SelectionChangedEventHandler SelectionChanged;

        public IncrementalViewer()
        {
            CanRefresh = true;
            CanIncrease = true;
            IncreaseListBox = new ClickListBox();
            IncreaseListBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Items"));
            IncreaseListBox.ClickItem += item => ClickItemChanged?.Invoke(item);
            IncreaseListBox.SelectionChanged += (s, e) => SelectionChanged?.Invoke(s, e);
            Content = IncreaseListBox;
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
        }

        public ClickListBox IncreaseListBox { get; private set; }

        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public bool CanRefresh { get; set; }

        public bool CanIncrease { get; set; }

        /// <summary>
        /// Back to a fresh first page: scrolled to the top, no request pending, more pages allowed.
        /// </summary>
        public void Reset()
        {
            _loading = false;
            _allLoaded = false;
            _scrollViewer?.ScrollToTop();
        }

        /// <summary>
        /// Ends the pending request. AllLoaded means there is no further page.
        /// </summary>
        public void Notify(LoadResult result)
        {
            _loading = false;
            _allLoaded = result == LoadResult.AllLoaded;
        }

        /// <summary>
        /// Content other than the list is put in a ScrollViewer, so it scrolls and pages too.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            var element = newContent as UIElement;
            if (element == null || element == IncreaseListBox || element is ScrollViewer)
                return;
            var scrollViewer = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
            Content = scrollViewer;
            scrollViewer.Content = element;
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _scrollViewer = (ScrollViewer)e.OriginalSource;
            if (e.VerticalChange > 0 && IsAtBottom())
            {
                Request(LoadAction.Increase);
            }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            if (_scrollViewer == null)
                return;
            // A wheel turn that cannot scroll any further asks for more at either end.
            if (e.Delta > 0 && _scrollViewer.VerticalOffset <= 0)
            {
                Request(LoadAction.Refresh);
            }
            else if (e.Delta < 0 && IsAtBottom())
            {
                Request(LoadAction.Increase);
            }
        }

        private bool IsAtBottom()
        {
            return _scrollViewer.VerticalOffset + _scrollViewer.ViewportHeight >= _scrollViewer.ExtentHeight - 1;
        }

        private void Request(LoadAction action)
        {
            if (_loading)
                return;
            if (action == LoadAction.Refresh ? !CanRefresh : (!CanIncrease || _allLoaded))
                return;
            _loading = true;
            if (action == LoadAction.Refresh)
            {
                _allLoaded = false;
            }
            LoadActionHandle?.Invoke(action);
        }
    }
}
