/*
 * Modal dialog for editing a course's comma-separated tags. Show creates it over the main window,
 * fills the text box with the current tags, loads saved tag records into the list, and blocks
 * until the dialog closes, then returns the TagResult. Picking a saved tag appends it to the text.
 * OK splits the text, drops blank and overlong pieces, removes case-insensitive duplicates,
 * enforces the tag count limit, saves the tags as records and joins them back into the result.
 * Deleting a record removes it from the list, the selection and the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Bridger.Common;
using VeldaRel.Common.Config;
using VeldaRel.Business.Account;
using VeldaRel.Log;

namespace VeldaRel.Views.Teacher.MyCourse.Course
{
    /// <summary>
    /// TagSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TagSelectWindow
    {
        private TagResult _result;

        private DradarelClientType _clientType;

        public TagSelectWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the borderless window by the element that raised the event.
            DragMove();
        }

        /// <summary>
        /// Returns null if building or showing the window throws; otherwise the TagResult whose Suc
        /// tells whether OK or Cancel ended it.
        /// </summary>
        public static TagResult Show(string tag, DradarelClientType userType)
        {
            TagResult result;
            try
            {
                TagSelectWindow window = new TagSelectWindow()
                {
                    Owner = Application.Current.MainWindow,
                    _result = new TagResult(),
                    TagTextBox = { Text = tag },
                    _clientType = userType
                };
                // Data is bound before ShowDialog because ShowDialog blocks until the window
                // closes.
                window.BindingTagListData();
                window.ShowDialog();
                result = window._result;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// 如果当前用户是游客，则使用0作为记录标识符
        /// </summary>
        /// <returns></returns>
        private int ReocrdId()
        {
            // Both loading and saving use this id, so all guests share the records stored under 0.
            return _clientType == DradarelClientType.Guest ? 0 : UserConfigInfos.Instance().Id;
        }

        private void BindingTagListData()
        {
            int recordId = ReocrdId();
            List<TagRecord> tagRecords = TagRecordDatabase.Instance().SelectAll(20, recordId);

            // An ObservableCollection is used because OnDeleteTag casts ItemsSource back to this
            // type and removes from it, and the list updates itself when that happens.
            ObservableCollection<TagRecord> dataList = new ObservableCollection<TagRecord>();
            foreach (TagRecord tagRecord in tagRecords)
            {
                dataList.Add(tagRecord);
            }
            TagListBox.ItemsSource = dataList;
        }

        /// <summary>
        /// 字符串转标签
        /// 逗号隔开的标记，
        /// 每个标记不能超过SiteConst.TagTextMaxCount,超过的丢弃。
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private IList<string> StringToTags(string str)
        {
            List<string> validTags = new List<string>();
            if (!string.IsNullOrWhiteSpace(str))
            {
                // Pieces are not trimmed, so "math, art" yields "math" and " art" with its leading
                // space.
                string[] tags = str.Split(',');
                foreach (string tag in tags.Where(t => !string.IsNullOrWhiteSpace(t)))
                {
                    // An overlong piece is reported and dropped, but the other pieces are still
                    // kept. Example: "a,,b" yields "a" and "b" because the empty piece is filtered
                    // out.
                    if (tag.Count() > SiteConst.TagTextMaxCount)
                    {
                        //如果超过最大字数
                        ToastMessage(string.Format("单个标签字数超过{0}个。", SiteConst.TagTextMaxCount));
                        continue;
                    }

                    if (!string.IsNullOrWhiteSpace(tag))
                    {
                        validTags.Add(tag);
                    }
                }
            }
            return validTags;
        }

        /// <summary>
        /// 获得有效的标签
        /// 去掉重复的
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private IList<string> GetValidTags(IList<string> list)
        {
            List<string> tags = new List<string>();
            // The first spelling is kept and order is preserved. Example: "Math", "math", "Art"
            // gives "Math", "Art".
            foreach (string tag in list)
            {
                if (!Find(tags, tag))
                {
                    tags.Add(tag);
                }
            }
            return tags;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            string text = TagTextBox.Text.Trim();
            IList<string> tags = StringToTags(text);
            //去掉重复的
            IList<string> validTags = GetValidTags(tags);
            // The count is checked after duplicates are removed. Over the limit, the window stays
            // open so the user can edit the text.
            if (validTags.Count > SiteConst.TagMaxCount)
            {
                //如果数量大于
                ToastMessage(string.Format("标签数目超过{0}个。", SiteConst.TagMaxCount));
            }
            else
            {
                // Tags are recorded before the result is filled, so they appear in the saved list
                // the next time the window opens.
                TagRecordDatabase.Instance().Insert(validTags, ReocrdId());
                _result.Tag = FunConst.TagListToString(validTags);
                _result.Suc = true;
                Close();
            }
        }

        private bool Find(IEnumerable<string> list, string str)
        {
            bool isFind = false;
            foreach (string s in list)
            {
                // Comparison is ordinal and ignores case, but it does not ignore spaces, so "art"
                // and " art" both survive.
                if (string.Compare(str, s, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    isFind = true;
                    break;
                }
            }
            return isFind;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel reports failure and leaves the tag in the result unset.
            _result.Suc = false;
            Close();
        }

        private void ToastMessage(string str)
        {
            Toaster.Toast(this, str);
        }

        private void OnDeleteTag(object sender, RoutedEventArgs e)
        {
            // The delete button's Tag holds the TagRecord of its list row; a missing record makes
            // this a no-op.
            TagRecord tagRecord = (TagRecord)((Button)sender).Tag;
            if (tagRecord == null)
            {
                return;
            }
            ObservableCollection<TagRecord> dataList = (ObservableCollection<TagRecord>)TagListBox.ItemsSource;
            dataList.Remove(tagRecord);
            if (TagListBox.SelectedItems != null)
            {
                TagListBox.SelectedItems.Remove(tagRecord);
            }

            // The database row is deleted only after the record is removed from the list and the
            // selection.
            TagRecordDatabase.Instance().Delete(tagRecord);
        }

        private void OnClearTag(object sender, RoutedEventArgs e)
        {
            TagTextBox.Text = string.Empty;
        }

        private void TagListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TagRecord tagRecord = TagListBox.SelectedItem as TagRecord;
            if (tagRecord == null)
                return;

            string selectTag = tagRecord.Tag;
            if (string.IsNullOrWhiteSpace(TagTextBox.Text))
            {
                TagTextBox.Text = selectTag;
            }
            else
            {
                string oldTextBoxTag = TagTextBox.Text;
                // Substring test, ignoring case: with text "mathematics", choosing "math" adds
                // nothing, while choosing "art" gives "mathematics,art".
                if (oldTextBoxTag.IndexOf(selectTag, StringComparison.OrdinalIgnoreCase) == -1)
                {
                    TagTextBox.Text = TagTextBox.Text + "," + tagRecord.Tag;
                }
            }
        }
    }
}
