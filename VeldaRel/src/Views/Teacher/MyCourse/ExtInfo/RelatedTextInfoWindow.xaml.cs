/*
 * A modal dialog that collects a name and content, validates them, and returns a result object.
 * Show fills the fields, then blocks in ShowDialog and reads _result after the window closes. Only
 * HandleInput clears Cancel, and it closes the window only once every check passes. Any exception
 * in Show is toasted, logged and turned into a cancelled result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Teacher.MyCourse.ExtInfo {
	/// <summary>
	/// RelatedTextInfoWindow.xaml 的交互逻辑
	/// </summary>
	public partial class RelatedTextInfoWindow : Window {
		/// <summary>
		/// Closing by the title bar runs neither OnOk nor OnCancel, so Cancel stays true until
		/// HandleInput accepts the input.
		/// </summary>
		private RelatedTextInfoResult _result = new RelatedTextInfoResult { Cancel = true };

		public RelatedTextInfoWindow() {
			InitializeComponent();
			// Text assigned in code bypasses MaxLength, so a longer preset name is still possible
			// and HandleInput checks the limit again.
			this.NameTextBox.MaxLength = SiteConst.MaxCourseNameCount;
		}

		private void OnOk(object sender, RoutedEventArgs e) {
			this.HandleInput();
		}

		private void OnCancel(object sender, RoutedEventArgs e) {
			this._result.Cancel = true;
			this.Close();
		}

		private void NameTextBox_OnTextChanged(object sender, TextChangedEventArgs e) {
			this.SetNameRemainCount(this.NameTextBox.Text.Count());
		}

		/// <summary>
		/// 显示对话框
		/// </summary>
		/// <param name="title">标题</param>
		/// <param name="name">名字</param>
		/// <param name="content">内容</param>
		/// <returns></returns>
		public static RelatedTextInfoResult Show(string title, string name, string content) {
			try {
				var window = new RelatedTextInfoWindow {
					Owner = Application.Current.MainWindow,
					CaptionTextBlock = {Text = title},
					NameTextBox = {Text = name},
					ContentTextBox = {Text = content},
				};
				// Sets the counter for the preset name; a null name throws here and ends in the
				// catch, returning a cancelled result.
				window.SetNameRemainCount(name.Count());
				window.ShowDialog();
				return window._result;
			}
			catch (Exception ex) {
				Toaster.Toast("出现异常：" + ex.Message);
				LogHelper.WriteException(ex);
				return new RelatedTextInfoResult { Cancel = true };
			}
		}

		/// <summary>
		/// 设置还可以输入的字符数
		/// </summary>
		/// <param name="count">已经输入的字符数</param>
		private void SetNameRemainCount(int count) {
			// Can go negative, e.g. limit 20 with a 25-character preset name shows -5.
			var remain = SiteConst.MaxCourseNameCount - count;
			this.NameRemainCountTextBlock.Text = "还可以输入" + remain + "个字";
		}

		/// <summary>
		/// 处理输入
		/// </summary>
		private void HandleInput() {
			//判断名字是否输入
			var nameCount = this.NameTextBox.Text.Count();
			if (nameCount <= 0) {
				Toaster.Toast(this, "请输入名称。");
				return;
			}
			//判断名称是否超出限制
			var nameRemain = SiteConst.MaxCourseNameCount - nameCount;
			if (nameRemain < 0) {
				Toaster.Toast(this, "名称字符数超出范围。");
				return;
			}
			//判断内容是否输入
			var contentCount = this.ContentTextBox.Text.Count();
			if (contentCount <= 0) {
				Toaster.Toast(this, "请输入内容。");
				return;
			}
			//判断内容是否超出限制
			var contentOut = contentCount - SiteConst.MaxRelatedContentTextCount;
			if (contentOut > 0) {
				Toaster.Toast(this, "内容已经超出" + contentOut + "字。");
				return;
			}

			// The result is filled before Close so Show can read it once ShowDialog returns.
			this._result.Cancel = false;
			this._result.Name = this.NameTextBox.Text.Trim();
			this._result.Content = this.ContentTextBox.Text.Trim();
			this.Close();
		}
	}

}
