/*
 * Shows a course's related items (text notes, web links and linked courses) in a list backed by
 * one RelevantInfoListViewModel, and lets a teacher add, edit, reorder and delete them when
 * editing is allowed. It is filled in one of two ways: Config with an ext-info object shows and
 * later rewrites that object, while Config with guid, version and file downloads the ext info and
 * shows it read-only. Download results come back through DownloadCompleted, which switches between
 * the loading, retry and detail layouts. On going back, SaveExtInfo writes the list into the
 * ext-info object only if HasChange finds a difference. Course playback is passed outward through
 * the PlayCourse event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.ViewModel.Course;
using VeldaRel.ViewModel.Other;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.Download;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Business.Enum;
using VeldaRel.Common;
using VeldaRel.Common.Other;
using VeldaRel.Utils.ImageLoad;
using VeldaRel.Log;
using VeldaRel.Views;
using VeldaRel.Views.Common.Play;
using VeldaRel.Views.Teacher.MyCourse.ExtInfo;
using VeldaRel.Views.Teacher.MyCourse.Question;
using Telerik.Windows.DragDrop;
using CourseContentType = VeldaRel.Bridger.Course.DradarelCourseContentType;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    public partial class RelevantInfoControl : UserControl
    {
        /// <summary>
        /// Shared by the toolbar and the list box, so edits made through either one show up in the
        /// other.
        /// </summary>
        private readonly RelevantInfoListViewModel _relevantInfoViewModel = new RelevantInfoListViewModel();

        public RelevantInfoControl()
        {
            InitializeComponent();

            // Both bindings point at the same view model instance, which keeps the toolbar's state
            // and the list contents in step.
            InfoNewEditBar.DataContext = _relevantInfoViewModel;
            InfolistBox.DataContext = _relevantInfoViewModel;
        }

        // IDownloadTaskSponsor

        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            // Always returns 0, whatever the task.
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
            // 进度的回调会一进入下一阶段，自己走的
            // 这里显示用不着
        }

        /// <summary>
        /// Runs when the task started in StartDownloadExtInfo ends. A failure shows the retry
        /// layout, and LoadWaiting_OnTryLoad restarts the download from the stored _guid, _version
        /// and _file.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                ToastMessage("关联内容下载失败。\r\n" + errorDescription);
                ShowLoadStateLayout(LoadState.Repeat);
                return;
            }

            // The finished task is not read here; the result is looked up by _guid, which the
            // second Config overload set. If the manager has no entry for it, the layout is left
            // as it was.
            var extInfo = DradarelCourseExtInfoManager.Instance().Find(_guid);
            if (extInfo == null)
                return;

            ShowLoadStateLayout(LoadState.Complete);
            SetExtInfo(extInfo);
        }

        // 暴露接口

        public void Init(CourseUserType type)
        {
            _courseUserType = type;
        }

        /// <summary>
        /// Editable path: the given ext info becomes _extInfo, which SaveExtInfo later clears and
        /// rebuilds. Drag reordering and the new/edit bar are shown only when canEdit is true.
        /// </summary>
        public void Config(ref DradarelCourseExtInfo info, bool canEdit)
        {
            _canEdit = canEdit;
            _extInfo = info;

            EnableDragDrop(_canEdit);
            InfoNewEditGird.Visibility = canEdit ? Visibility.Visible : Visibility.Collapsed;
            ShowLoadStateLayout(LoadState.Complete);
            // Reset comes before Add so that items from an earlier Config call are not kept.
            _relevantInfoViewModel.Reset();
            _relevantInfoViewModel.SetIsLocal(_canEdit);
            _relevantInfoViewModel.Add(_extInfo);
        }

        /// <summary>
        /// Read-only path: editing and drag-drop are always off here, and the list stays empty
        /// until the download completes.
        /// </summary>
        public void Config(string guid, long version, string file)
        {
            _canEdit = false;
            _guid = guid;
            _version = version;
            _file = file;

            EnableDragDrop(_canEdit);
            InfoNewEditGird.Visibility = Visibility.Collapsed;
            _relevantInfoViewModel.Reset();
            _relevantInfoViewModel.SetIsLocal(false);
            ShowExtInfo(guid, version, file);
        }

        // private

        private void ShowExtInfo(string guid, long version, string file)
        {
            // Exceptions thrown while starting the download are only logged, which leaves the
            // loading layout on screen.
            try
            {
                ShowLoadStateLayout(LoadState.Loading);
                StartDownloadExtInfo(guid, version, file);
            }
            catch (Exception exception)
            {
                LogHelper.WriteException(exception);
            }
        }

        private void SetExtInfo(DradarelCourseExtInfo info)
        {
            _relevantInfoViewModel.Reset();
            _relevantInfoViewModel.SetIsLocal(_canEdit);
            _relevantInfoViewModel.Add(info);
        }

        /// <summary>
        /// The version is passed to the task as an int. Only DownloadCompleted is subscribed, so
        /// progress is never shown.
        /// </summary>
        private void StartDownloadExtInfo(string guid, long version, string file)
        {
            var downloadTask = new FcExtInfoDownloadTask(guid, (int) version, file, DradarelDownloader.Instance());
            downloadTask.DownloadCompleted += DownloadCompleted;
            downloadTask.Start();
        }

        /// <summary>
        /// Saving happens only on this exit path and only for editable content; afterwards the
        /// control just hides itself.
        /// </summary>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            if (_canEdit)
                SaveExtInfo();

            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds the ext info from scratch in the list's current order, so a drag reorder alone
        /// is enough to change what is saved. Each course item's thumbnail URL is read from its
        /// ImageTask.
        /// </summary>
        private void SaveExtInfo()
        {
            if (!HasChange())
                return;

            _extInfo.RemoveAll();

            // If Items is null the ext info is still saved, with no items left.
            if (_relevantInfoViewModel.Items != null)
            {
                var count = _relevantInfoViewModel.Items.Count;
                for (var i = 0; i < count; i++)
                {
                    var item = _relevantInfoViewModel.Items[i];
                    var type = item.Type;
                    var extItemInfo = _extInfo.CreateItem(type);
                    extItemInfo.SetName(item.Name);

                    switch (type)
                    {
                        case DradarelCourseExtItemType.DradarelCourseExtItemTypeCourse:
                            extItemInfo.SetCourseContentType((DradarelCourseContentType) item.CourseContentType);
                            extItemInfo.SetCourseId((uint) item.Id);
                            extItemInfo.SetCourseGuid(item.Guid);
                            extItemInfo.SetCourseLocationType(item.LocationType);
                            extItemInfo.SetCourseThumbnailUrl(item.ImageTask.ImgUrl);
                            break;
                        case DradarelCourseExtItemType.DradarelCourseExtItemTypeText:
                            extItemInfo.SetText(item.Content);
                            break;
                        case DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl:
                            extItemInfo.SetUrl(item.Content);
                            break;
                    }

                    _extInfo.Append(extItemInfo);
                }
            }

            _extInfo.Save();
        }

        /// <summary>
        /// Reports a change when the counts differ; with equal counts it compares position by
        /// position using RelevantInfoItem.Equals. For example, two lists of 3 whose first two
        /// items swapped places give a change at index 0 if Equals tells them apart. Two empty
        /// lists give no change.
        /// </summary>
        private bool HasChange()
        {
            var oldList = GetExtItemInfo(_extInfo);
            var newList = _relevantInfoViewModel.Items;

            var oldCount = oldList.Count;
            var newCount = newList.Count;

            var hasChange = false;
            if (oldCount != newCount)
                hasChange = true;
            else if (oldCount != 0)
            {
                for (var i = 0; i < oldCount; i++)
                {
                    var oldItem = oldList[i];
                    var newItem = newList[i];

                    if (!oldItem.Equals(newItem))
                    {
                        hasChange = true;
                        break;
                    }
                }
            }
            return hasChange;
        }

        /// <summary>
        /// Turns the stored ext info into view items for HasChange. A null info gives an empty
        /// list, and each course item also starts a thumbnail load through ImageLoader.
        /// </summary>
        private IList<RelevantInfoItem> GetExtItemInfo(DradarelCourseExtInfo info)
        {
            var list = new System.Collections.Generic.List<RelevantInfoItem>();
            if (info == null)
                return list;

            var count = info.Count();
            for (var i = 0; i < count; i++)
            {
                var item = new RelevantInfoItem();
                var extInfo = info.Item(i);

                var type = extInfo.Type();
                item.Type = type;
                item.Name = extInfo.Name();

                switch (type)
                {
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeText:
                        item.Content = extInfo.Text();
                        break;
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl:
                        item.Content = extInfo.Url();
                        break;
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeCourse:
                        var locationType = extInfo.CourseLocationType();
                        item.LocationType = locationType;
                        item.Guid = extInfo.CourseGuid();
                        // The stored id is cast to int here; SaveExtInfo casts it back to uint.
                        item.Id = (int) extInfo.CourseId();
                        item.CourseContentType = (CourseContentType) extInfo.CourseContentType();
                        item.ImageTask.ImgUrl = extInfo.CourseThumbnailUrl();
                        item.ImageTask.IsLocalPicture = false;
                        item.ImageTask.Type = ThumbnailType.Course;
                        ImageLoader.LoadImage(item.ImageTask);
                        break;
                }

                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// Enters multi-select delete mode. Drag-drop is turned off so that taps select items
        /// instead of starting a reorder; OnFinishInfo and OnDeleteInfo undo all four steps.
        /// </summary>
        private void OnEditInfo()
        {
            ChangeRelevantInfoListEditState(true);
            ChangeListBoxSelectionMode(true);
            ClearListSelected();
            EnableDragDrop(false);
        }

        private void EnableDragDrop(bool enable)
        {
            if (enable)
            {
                // A new behavior is created on every enable, with reordering allowed and a
                // tap-and-hold trigger for touch input.
                var behavior = new Telerik.Windows.DragDrop.Behaviors.ListBoxDragDropBehavior
                {
                    AllowReorder = true
                };

                DragDropManager.SetTouchDragTrigger(behavior, TouchDragTrigger.TapAndHold);

                InfolistBox.DragDropBehavior = behavior;
            }
            else
                InfolistBox.DragDropBehavior = null;
        }

        private void ChangeRelevantInfoListEditState(bool editing)
        {
            _relevantInfoViewModel.SetItemsEditing(editing);
        }

        private void OnNewInfo()
        {
            InfoPopup.PlacementTarget = InfoNewEditBar.NewButton;
            InfoPopup.IsOpen = true;
        }

        private void OnFinishInfo()
        {
            ChangeRelevantInfoListEditState(false);
            ChangeListBoxSelectionMode(false);
            ClearListSelected();
            EnableDragDrop(true);
        }

        private void OnDeleteInfo()
        {
            // The confirmation is asked before the selection is checked, so answering Yes with
            // nothing selected still only returns.
            if (MessageBox.Show(Application.Current.MainWindow, "所有选中的关联都会被删除。\n确定要删除吗？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            var selectedItems = InfolistBox.SelectedItems;
            if (selectedItems == null || selectedItems.Count == 0)
                return;

            // The selection is copied into a list before removal, so the list does not change
            // while the view model removes from it.
            var list = selectedItems.Cast<RelevantInfoItem>().ToList();
            _relevantInfoViewModel.Remove(list);

            ChangeRelevantInfoListEditState(false);
            ChangeListBoxSelectionMode(false);
            ClearListSelected();
            EnableDragDrop(true);
        }

        private void ChangeListBoxSelectionMode(bool multi)
        {
            InfolistBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        private void ClearListSelected()
        {
            InfolistBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Menu positions map to item kinds: 0 adds text, 1 adds a web link, 2 opens the course
        /// picker in add mode. Any other index does nothing.
        /// </summary>
        private void InfoSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InfoPopup.IsOpen = false;
            var listBox = sender as ListBox;
            if (listBox == null)
                return;

            var index = listBox.SelectedIndex;
            if (index == -1)
                return;

            switch (index)
            {
                case 0:
                    var textItem = new RelevantInfoItem { Type = DradarelCourseExtItemType.DradarelCourseExtItemTypeText };
                    AddWebSiteOrText(ref textItem, true);
                    break;
                case 1:
                    var urlItem = new RelevantInfoItem { Type = DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl };
                    AddWebSiteOrText(ref urlItem, true);
                    break;
                case 2:
                    relevantCourseControl.Visibility = Visibility.Visible;
                    relevantCourseControl.Config();
                    _addCourse = true;
                    break;
            }

            // Clearing the selection lets the same entry be picked again later. The selection
            // change this causes runs this handler again, and it stops at the index -1 check.
            listBox.SelectedIndex = -1;
        }

        /// <summary>
        /// In add mode the dialog opens empty and a new item goes into the view model. In edit mode
        /// the dialog is prefilled and the existing item's Name and Content are set in place. A
        /// cancelled dialog changes nothing.
        /// </summary>
        private void AddWebSiteOrText(ref RelevantInfoItem info, bool add)
        {
            var label = info.Type == DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl ? "网页" : "文本";
            var result = add ? RelatedTextInfoWindow.Show(label, string.Empty, string.Empty) : RelatedTextInfoWindow.Show(label, info.Name, info.Content);
            if (result.Cancel)
                return;

            if (add)
                _relevantInfoViewModel.Add(info.Type, result.Name, result.Content);
            else
            {
                info.Name = result.Name;
                info.Content = result.Content;
            }
        }

        /// <summary>
        /// Cloud courses are played with their guid; school-library courses are played with an
        /// empty guid. Any other location only shows a toast.
        /// </summary>
        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var item = button.Tag as RelevantInfoItem;
            if (item == null)
                return;

            if (item.LocationType == DradarelCourseLocationType.DradarelCourseLocationTypeCloud)
                DoPlayCourse(PlayType.Cloud, item.CourseContentType, item.Name, null, 0, item.Id, item.Guid, false);
            else if (item.LocationType == DradarelCourseLocationType.DradarelCourseLocationTypeSchoolLibrary)
                DoPlayCourse(PlayType.Resource, item.CourseContentType, item.Name, null, 0, item.Id, string.Empty, false);
            else
                ToastMessage("未知的关联课件类型");
        }

        private void DoPlayCourse(PlayType type, CourseContentType contentType, string name, DradarelCourse course, int classId, int courseId, string guid, bool isNewCourse)
        {
            // Guests may not play video courses; every other combination goes on to raise
            // PlayCourse, marked as a related course.
            if (_courseUserType == CourseUserType.Guest && contentType == CourseContentType.Video)
            {
                ToastMessage("请登录后再播放视频课件");
                return;
            }

            OnPlayCourse(type, contentType, name, course, classId, courseId, guid, isNewCourse, true);
        }

        public event PlayCourseEventHandle PlayCourse;

        protected virtual void OnPlayCourse(PlayType type, CourseContentType contentType, string name, DradarelCourse course, int classId, int courseId, string guid, bool isNewCourse, bool isRelevantCourse)
        {
            // The handler is copied to a local first, so it cannot become null between the check
            // and the call.
            var handle = PlayCourse;
            if (handle != null)
                handle(new CoursePlayInfo { PlayType = type, ContentType = contentType, Name = name, Course = course, ClassId = classId, CourseId = courseId, Guid = guid, IsNewCourse = isNewCourse, IsRelatedCourse = isRelevantCourse });
        }

        /// <summary>
        /// Continues only when the first argument is true. _addCourse, set by the menu or by
        /// OnModifyRefCourse, decides whether a new item is added or _infoItem is overwritten.
        /// </summary>
        private void RelevantCourseControl_OnRelateCourse(bool cancel, CourseInfosViewModel courseInfo, DradarelCourseLocationType type)
        {
            if (!cancel)
                return;

            if (_addCourse)
                _relevantInfoViewModel.Add(courseInfo, type);
            else
            {
                _infoItem.Name = courseInfo.Name;
                _infoItem.Id = courseInfo.Id;
                _infoItem.Guid = courseInfo.Guid;
                _infoItem.ImageTask = courseInfo.ImageTask;
                _infoItem.CourseContentType = courseInfo.CourseContentType;
                _infoItem.LocationType = type;
            }
        }

        /// <summary>
        /// Forwards playback requests from the course picker unchanged, including its own
        /// related-course flag.
        /// </summary>
        private void RelevantCourseControl_OnPlayCourse(CoursePlayInfo info)
        {
            OnPlayCourse(info.PlayType, info.ContentType, info.Name, info.Course, info.ClassId, info.CourseId, info.Guid, info.IsNewCourse, info.IsRelatedCourse);
        }

        private void ToastMessage(string msg)
        {
            Toaster.Toast(msg, this, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        /// <summary>
        /// The picker is shown before the button's Tag is checked; _addCourse is set to false only
        /// when the Tag holds an item.
        /// </summary>
        private void OnModifyRefCourse(object sender, RoutedEventArgs e)
        {
            if (!_canEdit)
            {
                ToastMessage("只有教师本地课件才能修改.");
                return;
            }

            var button = sender as Button;
            relevantCourseControl.Visibility = Visibility.Visible;
            relevantCourseControl.Config();
            _infoItem = button.Tag as RelevantInfoItem;
            if (_infoItem == null)
                return;

            _addCourse = false;
        }

        private void OnOpenWebSite(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var item = button.Tag as RelevantInfoItem;
            if (item == null)
                return;

            // Opens the item's Content, which for link items holds the URL.
            Browser.OpenLink(item.Content);
        }

        /// <summary>
        /// OnEditWebSite and OnEditText share AddWebSiteOrText, which picks the dialog label from
        /// the item's type.
        /// </summary>
        private void OnEditWebSite(object sender, RoutedEventArgs e)
        {
            if (!_canEdit)
            {
                ToastMessage("只有教师本地课件才能修改.");
                return;
            }

            var button = sender as Button;
            var item = button.Tag as RelevantInfoItem;
            if (item == null)
                return;

            AddWebSiteOrText(ref item, false);
        }

        private void OnEditText(object sender, RoutedEventArgs e)
        {
            if (!_canEdit)
            {
                ToastMessage("只有教师本地课件才能修改.");
                return;
            }

            var button = sender as Button;
            var item = button.Tag as RelevantInfoItem;
            if (item == null)
                return;

            AddWebSiteOrText(ref item, false);
        }

        private void InfolistBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the toolbar's delete count equal to the number of selected items, but only
            // while the toolbar is in editing mode.
            if (InfoNewEditBar.State == ToolbarState.Editing)
                InfoNewEditBar.WillDeleteCount = InfolistBox.SelectedItems.Count;
        }

        private void LoadWaiting_OnTryLoad()
        {
            ShowLoadStateLayout(LoadState.Loading);
            StartDownloadExtInfo(_guid, _version, _file);
        }

        private void ShowDetailLayout(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A null loading value leaves the waiting control's state unchanged and only sets its
        /// visibility.
        /// </summary>
        private void ShowDetailWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
                LoadWaiting.State = (bool)loading ? LoadState.Loading : LoadState.Repeat;
            LoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Loading and Repeat both hide the details and show the waiting control, as a spinner or
        /// as a retry prompt. Complete does the reverse.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowDetailLayout(false);
                    ShowDetailWaiting(true, true);
                    break;
                case LoadState.Repeat:
                    ShowDetailLayout(false);
                    ShowDetailWaiting(true, false);
                    break;
                case LoadState.Complete:
                    ShowDetailLayout(true);
                    ShowDetailWaiting(false);
                    break;
            }
        }

        /// <summary>
        /// Set by Init; used only to block video playback for guests.
        /// </summary>
        private CourseUserType _courseUserType;
        /// <summary>
        /// True only for content given through the first Config overload with canEdit set; it gates
        /// saving, editing and drag-drop.
        /// </summary>
        private bool _canEdit;
        private DradarelCourseExtInfo _extInfo;
        /// <summary>
        /// Kept so that DownloadCompleted can look up the result and LoadWaiting_OnTryLoad can
        /// retry the download.
        /// </summary>
        private string _guid;
        private long _version;
        private string _file;
        /// <summary>
        /// True when the course picker was opened to add an item, false when it was opened to
        /// replace _infoItem.
        /// </summary>
        private bool _addCourse;
        private RelevantInfoItem _infoItem;
    }

    /// <summary>
    /// Adds a Name to the text input result, so a related item's title can be returned together
    /// with its content.
    /// </summary>
    public class RelevantTextInfoResult : TextInputResult
    {
        public string Name { get; set; }
    }
}
