/*
 * Shows a modal date-and-time picker, owned by the application's main window, and hands the chosen
 * value back to the caller. Show pre-fills the selector with the current time and blocks until
 * OnOk stores the selector's value or OnCancel clears it; both handlers close the window, and Show
 * then reads the stored value.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Teacher.MyCourse.Course
{
    /// <summary>
    /// BatchSetTimeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BatchSetTimeWindow
    {
        public BatchSetTimeWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Stays null unless OK is pressed, so closing the window any other way also makes Show
        /// return null.
        /// </summary>
        private DateTime? _dateTime;
        public static DateTime? Show()
        {
            try
            {
                var window = new BatchSetTimeWindow
                {
                    Owner = Application.Current.MainWindow,
                };
                window.TimeSelector.Time = DateTime.Now;
                window.ShowDialog();
                // ShowDialog returns only after the window has closed, so _dateTime holds whatever
                // OnOk or OnCancel last set.
                return window._dateTime;
            }
            catch (Exception ex)
            {
                // Errors while building or showing the dialog are toasted and logged, and the
                // caller gets null, the same as a cancel.
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return null;
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            _dateTime = TimeSelector.Time;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _dateTime = null;
            Close();
        }

        private void RadWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(!(bool)e.NewValue)
                return;
        }
    }
}
