/*
 * Shows a modal list of notice classes with some entries preselected, and returns which entries
 * were selected along with whether the dialog was cancelled. The static Show builds the window,
 * seeds the result as cancelled, marks the given selections, blocks on ShowDialog, and then copies
 * the list box's selection into the result. The OK and Cancel handlers only set the Cancel flag
 * before closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.Notice
{
    /// <summary>
    /// NoticeClassListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NoticeClassListWindow
    {
        /// <summary>
        /// Show creates this before the dialog opens, and the button handlers write into it, so the
        /// window is only usable through Show.
        /// </summary>
        private NoticeClassListResult _classListResult;
        public NoticeClassListWindow()
        {
            InitializeComponent();
        }

        public static NoticeClassListResult Show(IList<NoticeClassListModel> list, IList<NoticeClassListModel> selectList)
        {
            try
            {
                // Cancel starts as true, so closing the window any way other than OK reports a
                // cancellation.
                var window = new NoticeClassListWindow
                {
                    Owner = Application.Current.MainWindow,
                    _classListResult = new NoticeClassListResult {Cancel = true},
                    ClassListBox =
                    {
                        ItemsSource = list
                    }
                };
                foreach (var item in selectList)
                {
                    window.ClassListBox.SelectedItems.Add(item);
                }
                window.ShowDialog();
                // The selection is copied even when Cancel is true, so callers should check Cancel
                // before using Items.
                foreach (var item in window.ClassListBox.SelectedItems)
                {
                    window._classListResult.Items.Add(item as NoticeClassListModel);
                }
                return window._classListResult;
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
                // On any failure the caller gets an empty, cancelled result instead of an
                // exception.
                return new NoticeClassListResult {Cancel = true};
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            _classListResult.Cancel = false;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _classListResult.Cancel = true;
            Close();
        }
    }

    public class NoticeClassListResult
    {
        public bool Cancel { get; set; }
        public IList<NoticeClassListModel> Items = new List<NoticeClassListModel>();
    }
}
