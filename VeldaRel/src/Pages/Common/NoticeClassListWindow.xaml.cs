/*
 * A modal picker for classes. Show binds the full list, preselects the given items and blocks
 * until the dialog closes. It then copies the list box selection into a NoticeClassListResult.
 * Cancel starts as true and only the OK button clears it, so closing the window any other way
 * counts as cancelled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VeldaRel.Business.Model;
using VeldaRel.Common;

namespace VeldaRel.Pages.Common
{
	/// <summary>
	/// NoticeClassListWindow.xaml 的交互逻辑
	/// </summary>
	public partial class NoticeClassListWindow
	{
		private NoticeClassListResult _classListResult;
		private void OnOk(object sender, RoutedEventArgs e)
		{
			_classListResult.Cancel = false;
			this.Close();
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			_classListResult.Cancel = true;
			this.Close();
		}

		public NoticeClassListWindow()
		{
			InitializeComponent();
		}

		public static NoticeClassListResult Show(IList<NoticeClassListModel> list, IList<NoticeClassListModel> selectList)
		{
			try
			{
				// The result object is set before the dialog opens because the OK and Cancel
				// handlers write its Cancel flag.
				var window = new NoticeClassListWindow { Owner = Application.Current.MainWindow, _classListResult = new NoticeClassListResult() { Cancel = true }, ClassListBox = { ItemsSource = list } };

				foreach (var item in selectList)
				{
					window.ClassListBox.SelectedItems.Add(item);
				}

				window.ShowDialog();

				// The selection is copied even when the dialog was cancelled, so callers need to
				// check Cancel before using Items.
				foreach (var item in window.ClassListBox.SelectedItems)
				{
					window._classListResult.Items.Add(item as NoticeClassListModel);
				}
				return window._classListResult;

			}
			catch (Exception ex)
			{
				Toaster.Toast("出现异常：" + ex.Message);
                Log.LogHelper.WriteException(ex);
				// On any exception the caller gets a cancelled result with an empty Items list.
				return new NoticeClassListResult() { Cancel = true };
			}
		}

	}

	public class NoticeClassListResult
	{
		/// <summary>
		/// 是否取消了输入
		/// </summary>
		public bool Cancel { get; set; }

		/// <summary>
		/// 班级列表
		/// </summary>
		public IList<NoticeClassListModel> Items = new List<NoticeClassListModel>();
	}

}
