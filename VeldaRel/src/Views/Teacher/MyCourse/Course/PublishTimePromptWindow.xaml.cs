/*
 * Asks the user to confirm a publish time in a modal dialog and returns the answer as a bool. Show
 * writes the time as "yyyy-MM-dd HH:mm" into TimeRun, then blocks until OnOk or OnCancel sets
 * _result and closes the window, and returns that result.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Teacher.MyCourse.Course
{
    /// <summary>
    /// PublishTimePromptWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PublishTimePromptWindow
    {
        public PublishTimePromptWindow()
        {
            InitializeComponent();
        }

        
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Defaults to false, so closing the window without using either button counts as
        /// declining.
        /// </summary>
        private bool _result;

        public static bool Show(Window owner, DateTime time)
        {
            try
            {
                var window = new PublishTimePromptWindow
                {
                    Owner = owner,
                    TimeRun = {Text = time.ToString("yyyy-MM-dd HH:mm")}
                };
                window.ShowDialog();
                return window._result; 
            }
            catch (Exception ex)
            {
                // An exception while building or showing the prompt is toasted, logged and treated
                // as a refusal.
                Toaster.Toast("出现异常："+ex.Message);
                LogHelper.WriteException(ex);
                return false;
            }
        }
        
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _result = false;
            Close();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            _result = true;
            Close();
        }
    }
}
