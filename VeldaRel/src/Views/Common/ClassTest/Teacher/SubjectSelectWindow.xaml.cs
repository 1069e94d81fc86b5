/*
 * A modal dialog, owned by the main window and draggable by mouse, that lets the user pick one
 * subject from a list and returns its Id. The static Show method fills the list box, preselects
 * the entry whose Id matches the one passed in, and blocks on ShowDialog. After the dialog closes
 * it reads the Id that OnOk or OnCancel stored. A result of 0 means no selection, cancellation,
 * closing without a button, or an exception.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.ClassTest.Teacher
{
    /// <summary>
    /// Interaction logic for SubjectSelectWindow.xaml
    /// </summary>
    public partial class SubjectSelectWindow : Window
    {
        /// <summary>
        /// Written just before Close so that Show can read it after ShowDialog returns; it stays 0
        /// unless OK is pressed with a subject selected.
        /// </summary>
        private int _subjectId;

        public SubjectSelectWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {  
            if (SubjectListBox.SelectedItem != null)
            {
                SubjectInfoModel subject = SubjectListBox.SelectedItem as SubjectInfoModel;
                // A selected item that is not a SubjectInfoModel also yields 0.
                _subjectId = subject?.Id ?? 0;
            }
            else
            {
                _subjectId = 0;
            }

            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _subjectId = 0;
            Close();
        }

        public static int Show(System.Collections.Generic.IList<SubjectInfoModel> list, int subjectId = 0)
        {
            try
            {
                SubjectSelectWindow win = new SubjectSelectWindow
                {
                    Owner = Application.Current.MainWindow,
                    SubjectListBox = {ItemsSource = list}
                };
                int count = list.Count;
                // The loop does not stop at the first match, so if several subjects share the Id,
                // the last one is preselected; with the default subjectId of 0, nothing is
                // preselected unless some subject has Id 0.
                for (int i = 0; i < count; i++)
                {
                    SubjectInfoModel subject = list[i];
                    if (subject.Id == subjectId)
                    {
                        win.SubjectListBox.SelectedIndex = i;
                    }
                }

                win.ShowDialog();
                return win._subjectId;
        }
            catch (Exception e)
            {
                // Any failure while building or showing the dialog is toasted and logged, and 0 is
                // returned, which is the same result as a cancel.
                Toaster.Toast("出现异常："+e.Message);
                LogHelper.WriteException(e);
                return 0;
            }
        }
    }
}
