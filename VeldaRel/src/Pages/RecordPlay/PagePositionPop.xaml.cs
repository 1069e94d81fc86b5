/*
 * Lets the user choose where to insert a page: first, before the current page or after it. Each
 * handler calls Hide first and then raises PagePositionChange with the matching
 * DradarelWhiteboardInsertPageType. The event is raised directly from the click, not when the
 * popup closes.
 */
using System.Windows;
using VeldaRel.Bridger;
using VeldaRel.Control;
using Telerik.Windows.Controls;

namespace VeldaRel.Pages.RecordPlay {
    public partial class PagePositionPop : PopUserControl {
        public PagePositionPop() {
            InitializeComponent();
        }

        public event PagePositionChangeEventHandle PagePositionChange;
        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected virtual void OnPagePositionChange(DradarelWhiteboardInsertPageType pos) {
            if (PagePositionChange != null)
                PagePositionChange(pos);
        }

        private void OnInsertFirst(object sender, RoutedEventArgs e) {
            Hide();
            OnPagePositionChange(DradarelWhiteboardInsertPageType.First);
        }

        private void OnBeforeCurrent(object sender, RoutedEventArgs e) {
            Hide();
            OnPagePositionChange(DradarelWhiteboardInsertPageType.BeforeCurrent);
        }

        private void OnBehindCurrent(object sender, RoutedEventArgs e) {
            Hide();
            OnPagePositionChange(DradarelWhiteboardInsertPageType.BehindCurrent);
        }
    }
}
