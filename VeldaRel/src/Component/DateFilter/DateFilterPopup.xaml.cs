/*
 * A single-date picker shown as a PopUserControl. Show preselects a date on the calendar, and OK
 * stores the selection. Cancel clears it to null. Both OK and Cancel hide the popup and then raise
 * DateSelectionChanged, so listeners read StartDateTime and treat null as a cancelled pick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using VeldaRel.Log;

namespace VeldaRel.Component.DateFilter
{
    /// <summary>
    /// DateFilterPopup.xaml 的交互逻辑
    /// </summary>
    public partial class DateFilterPopup : PopUserControl
    {
        /// <summary>
        /// 选定日期
        /// </summary>
        private DateTime? _startDateTime = DateTime.Now;

        public event DateSelectionChangedEventHandle DateSelectionChanged;
        protected virtual void OnDateSelectionChanged()
        {
            if (DateSelectionChanged != null)
            {
                DateSelectionChanged();
            }
        }

        /// <summary>
        /// Read-only. Before any OK or Cancel it holds the construction time, including the time of
        /// day.
        /// </summary>
        public DateTime? StartDateTime
        {
            get
            {
                return _startDateTime;
            }
        }

        public DateFilterPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示
        /// </summary>
        public new void Show(DateTime? date = null)
        {
            // With no argument, the calendar opens on the current moment.
            Calendar.SelectedDate = date ?? DateTime.Now;
            base.Show();
        }

        public void ResetDisplayDate()
        {
            try
            {
                Calendar.SelectedDate = DateTime.Now;
                Calendar.DisplayDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            var dateTime = Calendar.SelectedDate;
            if (dateTime != null)
            {
                _startDateTime = dateTime.Value;
            }
            else
            {
                Toaster.Toast("无效的日期，请选择合法的日期。");
                return;
            }
            // Hidden first, so handlers of the event run with the popup already closed.
            Hide();
            OnDateSelectionChanged();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel is reported through the same event, with a null date instead of a separate
            // notification.
            _startDateTime = null;
            Hide();
            OnDateSelectionChanged();
        }

        private void Calendar_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // When the mouse continues to be down on a calendar item, we should  
            // release the mouse so that it can be captured by the next item. 
            if (Mouse.Captured is CalendarItem)
            {
                Mouse.Capture(null);
            }
        }
    }
}
