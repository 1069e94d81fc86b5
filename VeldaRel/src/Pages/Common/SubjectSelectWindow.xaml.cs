/*
 * A modal dialog for picking one subject from a list. Show preselects the entry whose Id matches
 * subjectId, blocks until the window closes and returns the stored Id. OK stores the selected
 * item's Id, while Cancel, OK with no selection, or an exception all give 0.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// SubjectSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SubjectSelectWindow : Window
    {
        /// <summary>
        /// Read by Show after ShowDialog returns; it stays 0 if the window is closed without OK.
        /// </summary>
        private int _subjectId = 0;//返回学科ID
        public SubjectSelectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the borderless window be dragged by the element handling this event.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #region 按钮事件处理

        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (SubjectListBox.SelectedItem != null)
            {
                var item = SubjectListBox.SelectedItem as SubjectInfoModel;
                _subjectId =  item != null ? item.Id : 0;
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

        #endregion
        public static int Show(IList<SubjectInfoModel> list,int subjectId = 0)
        {
            try
            {
                var window = new SubjectSelectWindow {Owner = Application.Current.MainWindow};
                window.SubjectListBox.ItemsSource = list;

                var listCount = list.Count;
                // If several entries match subjectId, the last one stays selected; with no match
                // nothing is preselected.
                for (var i = 0; i < listCount; i++)
                {
                    var item = list[i];
                    if (item.Id == subjectId)
                    {
                        window.SubjectListBox.SelectedIndex = i;
                    }
                }
                window.ShowDialog();
                return window._subjectId;
            }
            catch (Exception e)
            {
                // Any exception while building or showing the dialog is toasted and logged, and
                // Show returns 0.
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
                return 0;
            }

        }
    }
}
