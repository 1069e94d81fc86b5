/*
 * Runs a modal dialog that edits a comma-separated tag string and remembers the tags that were
 * used. Show builds the window with the initial text and user type, loads stored TagRecords for
 * the record id into the list, and blocks until OK or Cancel closes it. Picking a stored tag
 * appends it to the text. OK splits, validates and deduplicates the text, saves the tags to
 * App.TagRecordDatabase(), and writes the joined string into the result. Show returns that result,
 * or null if an exception was raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Account;
using VeldaRel.Bridger;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// TagSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TagSelectWindow : Window
    {
        /// <summary>
        /// Created in Show before the dialog opens. OnOk sets Suc to true and OnCancel sets it to
        /// false; closing the window any other way leaves the object as it was created.
        /// </summary>
        private TagResult _result;

        private DradarelClientType _clientType;

        public TagSelectWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 标签选择对话框
        /// </summary>
        public static TagResult Show(string tag, DradarelClientType userType)
        {
            try
            {
                // Show is static inside the class, so the initializer can set private fields.
                // TagTextBox = { Text = tag } sets Text on the text box that InitializeComponent
                // already created.
                var wnd = new TagSelectWindow
                {
                    Owner = Application.Current.MainWindow,
                    _result = new TagResult(),
                    TagTextBox = { Text = tag },
                    _clientType = userType
                };
                wnd.BindingTagListData();
                // ShowDialog blocks until OnOk or OnCancel calls Close, so _result is filled in by
                // the time it is returned.
                wnd.ShowDialog();

                return wnd._result;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
            // Null means an exception occurred, which differs from a result whose Suc is false;
            // callers have to check for both.
            return null;
        }

        private int ReocrdId()
        {
            // All guests share record id 0, while signed-in users use their configured Id, so each
            // user reads and writes a separate set of stored tags.
            return _clientType == DradarelClientType.Guest ? 0 : App.UserConfigInfos().Id;
        }

        private void BindingTagListData()
        {
            var id = ReocrdId();
            var list = App.TagRecordDatabase().SelectAll(20, id);
            // The records are wrapped in an ObservableCollection so that removing one in
            // OnDeleteTag also updates the list box.
            var ret = new ObservableCollection<TagRecord>();
            foreach (TagRecord t in list)
            {
                ret.Add(t);
            }
            TagListBox.ItemsSource = ret;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Only the whole string is trimmed, not each piece. For example, "a, B ,,A" splits
            // into "a", " B ", "" and "A". The empty piece is skipped and " B " keeps its spaces,
            // which also count toward the length limit.
            var str = TagTextBox.Text.Trim();
            var list = new List<string>();
            if (!string.IsNullOrWhiteSpace(str))
            {
                var tags = str.Split(new[] { ',' });
                foreach (var t in tags.Where(t => !string.IsNullOrWhiteSpace(t)))
                {
                    // One over-long tag aborts the whole OK action with a toast and leaves the
                    // dialog open for editing.
                    if (t.Count() > SiteConst.TagTextMaxCount)
                    {
                        ToastMessage(string.Format("单个标签字数超过{0}个。", SiteConst.TagTextMaxCount));
                        return;
                    }
                    if(!string.IsNullOrWhiteSpace(t))
                    {
                        list.Add(t);
                    }
                      
                }
            }
            var ret = new List<string>();
            foreach (var t in list)
            {
                // Duplicates are dropped case-insensitively and the first spelling is kept. In the
                // example, the result is "a" and " B ", and "A" is discarded.
                if (!Find(ret, t))
                {
                    ret.Add(t);
                }
            }
            // The limit is checked after deduplication, so repeated tags do not count toward it.
            // When it is exceeded, nothing is saved and the dialog stays open.
            if (ret.Count > SiteConst.TagMaxCount)
            {
                ToastMessage(string.Format("标签数目超过{0}个。", SiteConst.TagMaxCount));
            }else
            {
                App.TagRecordDatabase().Insert(ret, ReocrdId());
                _result.Tag = ret.TagListToString();
                _result.Suc = true;
                Close();
            }
        }

        private bool Find(IEnumerable<string> list, string str)
        {
            var ret = false;
            foreach (var t in list)
            {
                // Ordinal, case-insensitive comparison, so "Tag" and "TAG" count as the same tag.
                if (string.Compare(str,t, StringComparison.OrdinalIgnoreCase)==0)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _result.Suc = false;
            Close();
        }

        private void ToastMessage(string str)
        {
            Toaster.Toast(this, str, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        private void OnDeleteTag(object sender, RoutedEventArgs e)
        {
            // Removes the record from the visible list, then from the selection, then from the
            // database.
            var recored = (TagRecord)((Button) sender).Tag;
            if(recored == null)
            {
                return;
            }
            var collection = TagListBox.ItemsSource as ObservableCollection<TagRecord>;
            collection.Remove(recored);
            var items = TagListBox.SelectedItems;
            if(items != null)
            {
                items.Remove(recored);
            }
            App.TagRecordDatabase().Delete(recored);
        }

        private void OnClearTag(object sender, RoutedEventArgs e)
        {
            TagTextBox.Text = string.Empty;
        }

        private void TagListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is null when it is cleared, for example after a selected record is
            // deleted, and nothing is appended in that case.
            var recored = TagListBox.SelectedItem as TagRecord;
            if (recored == null)
                return;
            var t = recored.Tag;
            if (string.IsNullOrWhiteSpace(TagTextBox.Text))
            {
                TagTextBox.Text = t;
            }
            else
            {
                var text = TagTextBox.Text;
                // This is a substring test, not a tag match. With text "abc", picking "ab" adds
                // nothing, because "ab" already occurs inside "abc".
                if (text.IndexOf(t, StringComparison.OrdinalIgnoreCase) == -1)
                {
                    TagTextBox.Text = TagTextBox.Text + "," + recored.Tag;
                }
            }
        }
    }
}
