/*
 * A popup that asks where a new whiteboard page should be inserted: first, before the current
 * page, or after it. Each button hides the popup and then raises PagePositionChange with the
 * matching DradarelWhiteboardInsertPageType. Unlike IndicatorSelectPop, Hide runs before the
 * event, so handlers see the popup already hidden.
 */
using System.Windows;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Component.Control;

namespace VeldaRel.Views.Common.Record
{
    public partial class PagePositionPop : PopUserControl
    {
        public PagePositionPop()
        {
            InitializeComponent();
        }

        public event PagePositionChangeEventHandle PagePositionChange;

        protected virtual void OnPagePositionChange(DradarelWhiteboardInsertPageType pos)
        {
            // The local copy keeps the null check and the call on the same delegate.
            PagePositionChangeEventHandle handle = PagePositionChange;
            if (handle != null) handle(pos);
        }

        private void OnInsertFirst(object sender, RoutedEventArgs e)
        {
            Hide();
            OnPagePositionChange(DradarelWhiteboardInsertPageType.First);
        }

        private void OnBeforeCurrent(object sender, RoutedEventArgs e)
        {
            Hide();
            OnPagePositionChange(DradarelWhiteboardInsertPageType.BeforeCurrent);
        }

        private void OnBehindCurrent(object sender, RoutedEventArgs e)
        {
            Hide();
            OnPagePositionChange(DradarelWhiteboardInsertPageType.BehindCurrent);
        }
    }
}
