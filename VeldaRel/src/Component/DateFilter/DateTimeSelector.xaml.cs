/*
 * A date-and-time picker with four dependency properties: Time, and its parts Date, Hour and
 * Minute. Change callbacks keep them in step. Setting Time writes the three parts, and setting any
 * part rebuilds Time with seconds fixed at zero. Hour and Minute are coerced into their valid
 * ranges. The date comes from a calendar popup that only allows the current year and the next one,
 * while hours and minutes are offered as combo box lists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Common.Other;

namespace VeldaRel.Component.DateFilter
{
    /// <summary>
    /// DateTimeSelector.xaml 的交互逻辑
    /// </summary>
    public partial class DateTimeSelector : UserControl
    {
        /// <summary>
        /// The default is computed once, when the class is first initialised, and shared by every
        /// instance. WPF does not run TimeChanged for a default value, so the parts start from
        /// their own defaults.
        /// </summary>
        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register("Time", typeof(DateTime), typeof(DateTimeSelector), new PropertyMetadata(DateTime.Now, TimeChanged));

        public DateTime Time
        {
            get { return (DateTime)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        /// <summary>
        /// The default is midnight of the day the class was initialised.
        /// </summary>
        public static readonly DependencyProperty DateProperty =
            DependencyProperty.Register("Date", typeof(DateTime), typeof(DateTimeSelector), new PropertyMetadata(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day), DateChanged));
        public DateTime Date
        {
            get { return (DateTime)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        /// <summary>
        /// The coerce callback runs before the change callback, so HourChanged only ever sees 0 to
        /// 23.
        /// </summary>
        public static readonly DependencyProperty HourProperty =
            DependencyProperty.Register("Hour", typeof(int), typeof(DateTimeSelector), new PropertyMetadata(0, HourChanged, CoerceHourCallback));
        public int Hour
        {
            get { return (int)GetValue(HourProperty); }
            set { SetValue(HourProperty, value); }
        }

        public static readonly DependencyProperty MinuteProperty =
            DependencyProperty.Register("Minute", typeof(int), typeof(DateTimeSelector), new PropertyMetadata(0, MinuteChanged, CoerceMinuteCallback));
        public int Minute
        {
            get { return (int)GetValue(MinuteProperty); }
            set { SetValue(MinuteProperty, value); }
        }

        /// <summary>
        /// Splits the new Time into a midnight Date plus Hour and Minute. Each of those assignments
        /// fires its own callback, which writes Time back from the parts.
        /// </summary>
        private static void TimeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is DateTimeSelector)
            {
                DateTimeSelector selector = (DateTimeSelector)sender;
                DateTime date = (DateTime)args.NewValue;
                selector.Date = new DateTime(date.Year, date.Month, date.Day);
                selector.Hour = date.Hour;
                selector.Minute = date.Minute;
            }
        }

        /// <summary>
        /// Keeps the current Hour and Minute. For example, with Hour 9 and Minute 5, a new Date
        /// gives a Time of 09:05:00 on that day.
        /// </summary>
        private static void DateChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is DateTimeSelector)
            {
                DateTimeSelector selector = (DateTimeSelector)sender;
                DateTime date = (DateTime)args.NewValue;
                selector.Time = new DateTime(date.Year, date.Month, date.Day, selector.Hour, selector.Minute, 0);
            }
        }

        /// <summary>
        /// Rebuilds Time from the stored Date and Minute plus the new, already coerced hour.
        /// </summary>
        private static void HourChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is DateTimeSelector)
            {
                DateTimeSelector selector = (DateTimeSelector)sender;
                int hour = (int)args.NewValue;
                selector.Time = new DateTime(selector.Date.Year, selector.Date.Month, selector.Date.Day, hour, selector.Minute, 0);
            }
        }

        private static void MinuteChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is DateTimeSelector)
            {
                DateTimeSelector selector = (DateTimeSelector)sender;
                int minute = (int)args.NewValue;
                selector.Time = new DateTime(selector.Date.Year, selector.Date.Month, selector.Date.Day, selector.Hour, minute, 0);
            }
        }
        /// <summary>
        /// Clamps rather than rejects: 25 becomes 23, and -3 becomes 0.
        /// </summary>
        private static object CoerceHourCallback(DependencyObject d, object value)
        {
            int hour = (int)value;
            if (hour < 0)
            {
                return 0;
            }
            else if (hour >= 24)
            {
                return 23;
            }
            return hour;
        }

        /// <summary>
        /// The same clamping for minutes: 60 or more becomes 59, and any negative becomes 0.
        /// </summary>
        private static object CoerceMinuteCallback(DependencyObject d, object value)
        {
            int minute = (int)value;
            if (minute < 0)
            {
                return 0;
            }
            else if (minute >= 60)
            {
                return 59;
            }
            return minute;
        }

        public class HourInfoModel
        {
            public string Name { get; set; }
            public int Hour;
        }

        public class MinuteInfoModel
        {
            public string Name { get; set; }
            public int Minute;
        }

        public DateTimeSelector()
        {
            InitializeComponent();
            CalendarPopup.PlacementTarget = Application.Current.MainWindow;
            CalendarPopup.VerticalOffset = -30;
            int year = DateTime.Now.Year;
            // If the current year is Y, everything up to the last day of Y-1, and everything from
            // 1 January of Y+2 on, is blacked out. Only Y and Y+1 remain selectable.
            CalendarDateRange c1 = new CalendarDateRange(DateTime.MinValue, new DateTime(year - 1, 12, 31));
            CalendarDateRange c2 = new CalendarDateRange(new DateTime(year + 2, 1, 1), DateTime.MaxValue);
            Calendar.BlackoutDates.Add(c1);
            Calendar.BlackoutDates.Add(c2);
            Calendar.DisplayDate = DateTime.Now;

            // Twenty-four entries, 0 to 23, named "0时" through "23时".
            List<HourInfoModel> hours = new List<HourInfoModel>();
            for (int i = 0; i < 24; i++)
            {
                hours.Add(new HourInfoModel()
                {
                    Hour = i,
                    Name = string.Format("{0}时", i)
                });
            }
            HourComboBox.ItemsSource = hours;

            // Sixty entries, 0 to 59, named "0分" through "59分".
            List<MinuteInfoModel> minutes = new List<MinuteInfoModel>();
            for (int i = 0; i < 60; i++)
            {
                minutes.Add(new MinuteInfoModel()
                {
                    Minute = i,
                    Name = string.Format("{0}分", i)
                });
            }
            MinuteComboBox.ItemsSource = minutes;
        }

        private void OnFilter(object sender, RoutedEventArgs e)
        {
            // A WPF Calendar throws if SelectedDate falls on a blackout date, so a Date outside
            // the two allowed years is swapped for the current moment before it is shown.
            Calendar.SelectedDate = IsValidDate(Date);
            Show();
        }

        /// <summary>
        /// 禁用日期范围外的日期
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private DateTime IsValidDate(DateTime date)
        {
            DateTime tmpDate = date;
            int year = DateTime.Now.Year;
            DateTime c1 = new DateTime(year - 1, 12, 31);
            DateTime c2 = new DateTime(year + 2, 1, 1);
            if (date <= c1 || date >= c2)
            {
                tmpDate = DateTime.Now;
            }
            return tmpDate;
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
                // Stored as midnight. DateChanged then rebuilds Time with the current Hour and
                // Minute.
                Date = new DateTime(dateTime.Value.Year, dateTime.Value.Month, dateTime.Value.Day);
            }
            else
            {
                // The popup stays open, and Date is left unchanged.
                Toaster.Toast("无效的日期，请选择合法的日期。");
                return;
            }
            Hide();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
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
    }
}
