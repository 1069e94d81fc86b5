/*
 * A start-to-end date range filter: a button opens a calendar popup, and the same calendar is
 * confirmed twice, first for the start date and then for the end date. `_step` tracks which of the
 * two the OK button is confirming. The first OK parks the start date and blacks out every earlier
 * day. The second OK commits both dates, restyles the button and raises DateSelectionChanged.
 * Choosing all dates raises the same event with no range, and Info reports either the committed
 * range or two nulls. Reset and SetDate change the state from outside without raising the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Student.MyClass;

namespace VeldaRel.Component.DateFilter
{
    /// <summary>
    /// DateFilter.xaml 的交互逻辑
    /// </summary>
    public partial class DateFilter
    {
        /// <summary>
        /// 第一次为开始日期的选择
        /// </summary>
        private int _step = 0;

        /// <summary>
        /// 第一步选择的开始日期，结束日期确认后才生效
        /// </summary>
        private DateTime _pendingStartDateTime;

        /// <summary>
        /// 是否为所有日期
        /// </summary>
        private bool IsAllDate { get; set; }

        private DateTime StartDateTime { get; set; } = DateTime.Now.Date;

        private DateTime EndDateTime { get; set; } = DateTime.Now.Date;

        public event DateSelectionChangedEventHandle DateSelectionChanged;
        protected virtual void OnDateSelectionChanged()
        {
            if (DateSelectionChanged != null)
            {
                DateSelectionChanged();
            }
        }

        /// <summary>
        /// Built on each read: both dates are null while IsAllDate is set; otherwise it holds the
        /// committed range. A start confirmed in the first step but not yet paired with an end
        /// never shows up here.
        /// </summary>
        public DateFilterInfo Info
        {
            get
            {
                return IsAllDate ? new DateFilterInfo(null, null) : new DateFilterInfo(StartDateTime, EndDateTime);
            }
        }

        public DateFilter()
        {
            InitializeComponent();
            // The popup is placed against the main window rather than this control, and raised 50
            // device-independent pixels.
            CalendarPopup.PlacementTarget = Application.Current.MainWindow;
            CalendarPopup.VerticalOffset = -50;
        }

        public void Reset()
        {
            try
            {
                IsAllDate = true;
                _step = 0;
                StartDateTime = DateTime.Now.Date;
                // The range stays hidden while IsAllDate is true. AddMonths clamps the day to the
                // end of the month, so a start on the 31st, followed by a 30-day month, ends on
                // the 30th.
                EndDateTime = StartDateTime.AddMonths(1);
                TitleBlock.Text = "开始日期";
                HinTextBlock.Text = "请选择开始日期";
                SwitchDateButtonStyle();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Either date being null counts as all dates. The stored range is then left as it was, and
        /// no event is raised.
        /// </summary>
        public void SetDate(DateFilterInfo info)
        {
            _step = 0;
            TitleBlock.Text = "开始日期";
            HinTextBlock.Text = "请选择开始日期";
            if (info.StartDate == null || info.EndDate == null)
            {
                IsAllDate = true;
            }
            else
            {
                IsAllDate = false;
                StartDateTime = info.StartDate.Value;
                EndDateTime = info.EndDate.Value;
            }
            SwitchDateButtonStyle();
        }

        public void ResetDisplayDate()
        {
            try
            {
                Calendar.SelectedDate = DateTime.Now.Date;
                Calendar.DisplayDate = DateTime.Now.Date;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void OnFilter(object sender, RoutedEventArgs e)
        {
            _step = 0;
            TitleBlock.Text = "开始日期";
            HinTextBlock.Text = "请选择开始日期";
            // Blackouts left over from a previous first step are cleared. Without this, reopening
            // the popup would still hide days before the old pending start.
            Calendar.BlackoutDates.Clear();
            ResetDisplayDate();
            Show();
        }

        private void Show()
        {
            CalendarPopup.IsOpen = true;
        }

        private void Hide()
        {
            CalendarPopup.IsOpen = false;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            var dateTime = Calendar.SelectedDate;
            if (dateTime != null)
            {
                if (_step == 0)
                {
                    _pendingStartDateTime = dateTime.Value;
                    _step = 1;
                    // Blacks out everything up to the day before the pending start. The end can
                    // therefore equal the start but never come before it.
                    var cdr = new CalendarDateRange(DateTime.MinValue, _pendingStartDateTime.AddDays(-1));
                    Calendar.BlackoutDates.Add(cdr);
                    TitleBlock.Text = "结束日期";
                    HinTextBlock.Text = "请选择结束日期";
                    // The selection is cleared so the end must be picked on purpose; pressing OK
                    // without a pick shows the toast below.
                    Calendar.SelectedDate = null;
                    return;
                }
                // This is the second step: the pending start and the chosen end become the
                // committed range.
                IsAllDate = false;
                StartDateTime = _pendingStartDateTime;
                EndDateTime = dateTime.Value;
                SwitchDateButtonStyle();
                OnDateSelectionChanged();
            }
            else
            {
                // The popup stays open, and the current step is kept.
                Toaster.Toast("无效的日期，请选择合法的日期。");
                return;
            }
            Hide();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// Leaves the stored range untouched, so a later SetDate or OK replaces it. `_step` is not
        /// reset here, but OnFilter resets it on the next open.
        /// </summary>
        private void OnAllDate(object sender, RoutedEventArgs e)
        {
            IsAllDate = true;
            SwitchDateButtonStyle();
            OnDateSelectionChanged();
            Hide();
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

        /// <summary>
        /// Both styles are looked up in the main window's resources. A ranged button shows its
        /// dates as yyyy.MM.dd-yyyy.MM.dd.
        /// </summary>
        private void SwitchDateButtonStyle()
        {
            if (IsAllDate)
            {
                DateButton.Style = Application.Current.MainWindow.FindResource("SelectDateButtonStyle") as Style;
                DateButton.Content = null;
            }
            else
            {
                DateButton.Style = Application.Current.MainWindow.FindResource("AlreadySelectDateButtonStyle") as Style;
                DateButton.Content = string.Format("{0:yyyy.MM.dd}-{1:yyyy.MM.dd}", StartDateTime, EndDateTime);
            }
        }
    }
}
