/*
 * Shows a modal dialog for editing a related item's name and content under a given caption, with a
 * live count of how many name characters remain, and returns the confirmed, trimmed text in a
 * RelatedTextInfoResult. Show blocks in ShowDialog and then returns the window's result. OK runs
 * HandleInput, which closes the window only after every check passes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    /// <summary>
    /// 相关内容修改.
    /// </summary>
    public partial class RelatedTextInfoWindow
    {
        /// <summary>
        /// Cancel stays true until HandleInput accepts the input and clears it.
        /// </summary>
        private readonly RelatedTextInfoResult _result = new RelatedTextInfoResult {Cancel = true};

        public RelatedTextInfoWindow()
        {
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            HandleInput();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _result.Cancel = true;
            Close();
        }

        private void NameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Count(c => true) counts every character, so the value equals the text length. The
            // remaining-count label is updated on each edit.
            SetNameRemainCount(NameTextBox.Text.Count(c => true));
        }

        private void Content_OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        public static RelatedTextInfoResult Show(string title, string name, string content)
        {
            try
            {
                var wnd = new RelatedTextInfoWindow
                {
                    Owner = Application.Current.MainWindow,
                    CaptionTextBlock = {Text = title},
                    NameTextBox = {Text = name},
                    ContentTextBox = {Text = content},
                };
                // A null name makes this call throw, and the catch turns that into a cancelled
                // result.
                wnd.SetNameRemainCount(name.Count(item => true));
                wnd.ShowDialog();
                return wnd._result;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return new RelatedTextInfoResult() {Cancel = true};
            }
        }

        private void SetNameRemainCount(int count)
        {
            // Goes negative once the name is longer than MaxCourseNameCount, and the label then
            // turns red.
            var remain = SiteConst.MaxCourseNameCount - count;
            NameRemainCountTextBlock.Text = "还可以输入" + remain + "个字";
            NameRemainCountTextBlock.Foreground = new SolidColorBrush(remain < 0 ? Colors.Red : Colors.Black);
        }

        private void HandleInput()
        {
            // The checks run in this order: name empty, name too long, content empty, content too
            // long. The first failure toasts and leaves the window open. Counts use the untrimmed
            // text, while the stored values are trimmed.
            var nameCount = NameTextBox.Text.Count(item => true);

            if (nameCount <= 0)
            {
                Toaster.Toast(this, "请输入名称。");
                return;
            }

            var remain = SiteConst.MaxCourseNameCount - nameCount;
            if (remain < 0)
            {
                Toaster.Toast(this, "名称字符数超出范围。");
                return;
            }

            var contentCount = ContentTextBox.Text.Count(item => true);
            if (contentCount <= 0)
            {
                Toaster.Toast(this, "请输入内容。");
                return;
            }
       
            // How far the content is over its limit; for example, 5 when it has five characters
            // more than MaxRelatedContentTextCount.
            var exceed = contentCount - SiteConst.MaxRelatedContentTextCount;
            if (exceed > 0)
            {
                Toaster.Toast(this, "内容已经超出" + exceed + "字。");
                return;
            }

            _result.Cancel = false;
            _result.Name = NameTextBox.Text.Trim();
            _result.Content = ContentTextBox.Text.Trim();
            Close();
        }
    }

    /// <summary>
    /// 结果.
    /// </summary>
    public class RelatedTextInfoResult
    {
        /// <summary>
        /// 名称。
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 内容。
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 是否选择取消。
        /// </summary>
        public bool Cancel { get; set; }
    }
}
