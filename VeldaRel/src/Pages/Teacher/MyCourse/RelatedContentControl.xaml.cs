/*
 * A WPF user control that lists a course's related items (text, web address, linked course and
 * attachment) and, for local courses, lets the user add, edit, reorder and delete them. It is set
 * up in one of two ways. One Config overload takes an in-memory ext-info object and shows it at
 * once. The other takes a guid, version and file, starts a download with this control as sponsor,
 * and fills the list in DownloadCompleted. All edits work on the shared view model; when a local
 * user goes back, SaveExtInfo compares the view model with the ext info, rewrites and saves it
 * only if they differ, and raises RelatedInfoCountChanged. Course playback requests are passed out
 * through the PlayCourse event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.DragDrop.Behaviors;
using VeldaRel.Bridger;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.ImageLoad;
using VeldaRel.Log;
using VeldaRel.Pages.RecordPlay;
using VeldaRel.Control;
using VeldaRel.Pages.Common;


namespace VeldaRel.Pages.Teacher.MyCourse
{
    public partial class RelatedContentControl : IDownloadTaskSponsor
    {
        #region Field

        /// <summary>
        /// The working copy of the items. Both the toolbar and the list are bound to it, so every
        /// add, remove and reorder lands here before any save.
        /// </summary>
        private readonly RelatedInfoViewModel _relevantInfoViewModel = new RelatedInfoViewModel();
        /// <summary>
        /// True only after the first Config overload is called with isLocal set. It gates the edit
        /// bar, drag reordering, the edit handlers and saving on go-back.
        /// </summary>
        private bool _isLocal;
        /// <summary>
        /// Assigned only by the first Config overload. SaveExtInfo clears and refills this same
        /// object, so the caller sees the saved items through its own reference.
        /// </summary>
        private DradarelCourseExtInfo _extInfo;
        /// <summary>
        /// The guid, version and file are kept so that LoadWaiting_OnTryLoad can retry the same
        /// download and DownloadCompleted can look up the result by guid.
        /// </summary>
        private string _guid;
        private long _version;
        private string _file;
        /// <summary>
        /// Decides what RelevantCourseControl_OnRelateCourse does with the picked course: true adds
        /// a new item, false overwrites _infoItem.
        /// </summary>
        private bool _addCourse;
        private DradarelClientType _courseUserType = DradarelClientType.Guest;

        #endregion

        #region Construct

        public RelatedContentControl()
        {
            InitializeComponent();

            // Both controls share one view model, so the toolbar and the list always reflect the
            // same item collection.
            InfoNewEditBar.DataContext = _relevantInfoViewModel;
            InfolistBox.DataContext = _relevantInfoViewModel;
        }

        #endregion

        #region Implement IDownloadTaskSponsor

        /// <summary>
        /// Returns 0 for every task, whatever the task holds.
        /// </summary>
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        /// <summary>
        /// Progress is ignored; the waiting layout set by ShowExtInfo stays until completion.
        /// </summary>
        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
        }

        /// <summary>
        /// Download callback. On failure it shows the failed layout, which offers a retry through
        /// LoadWaiting_OnTryLoad, and toasts the error text after a fixed prefix. On success the
        /// downloaded info is read from the manager by _guid. If nothing is found, the method
        /// returns and the layout stays in the loading state.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                ShowLoadStateLayout(LoadState.Failed);
                ToastMessage("关联内容下载失败。\r\n" + errorDescription);
                return;
            }

            var info = App.CourseExtInfoManager().Find(_guid);
            if (info == null) return;

            ShowLoadStateLayout(LoadState.Success);
            SetExtInfo(info);
        }

        #endregion

        #region Show ext info

        /// <summary>
        /// Configures the control from an ext-info object already in memory. The ref parameter is
        /// only read, and its reference is stored in _extInfo for a later save.
        /// </summary>
        public void Config(ref DradarelCourseExtInfo info, DradarelClientType userType, bool isLocal)
        {
            MsgToastControl.Visibility = Visibility.Hidden;

            _isLocal = isLocal;
            _courseUserType = userType;
            _extInfo = info;

            EnableDragDrop(_isLocal);
            InfoNewEditGird.Visibility = _isLocal ? Visibility.Visible : Visibility.Collapsed;

            if (isLocal)
            {
                // The order here matters, because InfoSelector_OnSelectionChanged maps indices 0
                // to 3 to text, web address, course and attachment. Guests get only the first two
                // entries; teachers get all four.
                var newItems = new List<NewRelatedItem>
                {
                    new NewRelatedItem{ Text = "关联文本" },
                    new NewRelatedItem{ Text = "关联网址" }
                };

                if (_courseUserType == DradarelClientType.Teacher)
                {
                    newItems.Add(new NewRelatedItem { Text = "关联微课" });
                    newItems.Add(new NewRelatedItem { Text = "关联附件" });
                }

                RelateInfoListBox.ItemsSource = newItems;
            }
            // No download is needed, so the list is shown at once with the given items.
            ShowLoadStateLayout(LoadState.Success);
            _relevantInfoViewModel.Reset();
            _relevantInfoViewModel.SetCourseUserType(userType);
            _relevantInfoViewModel.Add(_extInfo);
        }

        /// <summary>
        /// Configures a read-only view of a remote course: the edit bar is hidden, the view model
        /// is emptied, and the items arrive later through DownloadCompleted.
        /// </summary>
        public void Config(string guid, long version, string file)
        {
            MsgToastControl.Visibility = Visibility.Hidden;

            _isLocal = false;
            _guid = guid;
            _version = version;
            _file = file;

            EnableDragDrop(_isLocal);
            InfoNewEditGird.Visibility = Visibility.Hidden;
            _relevantInfoViewModel.Reset();
            _relevantInfoViewModel.SetIsLocal(false);
            ShowExtInfo(guid, version, file);
        }

        /// <summary>
        /// Exceptions from starting the download are only logged. In that case the layout stays in
        /// Loading, with no toast.
        /// </summary>
        private void ShowExtInfo(string guid, long version, string file)
        {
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

        /// <summary>
        /// Rebuilds the view model from downloaded info, using whatever _isLocal and user type are
        /// current at completion time.
        /// </summary>
        private void SetExtInfo(DradarelCourseExtInfo info)
        {
            _relevantInfoViewModel.Reset();
            _relevantInfoViewModel.SetIsLocal(_isLocal);
            _relevantInfoViewModel.SetCourseUserType(_courseUserType);
            _relevantInfoViewModel.Add(info);
        }

        private void StartDownloadExtInfo(string guid, long version, string file)
        {
            // The cast narrows the long version to int before it is handed to the task.
            var task = App.DownloadTaskManager().CreateExtInfoTask();
            task.SetDownloadFile(guid, (int) version, file);
            // Registering this control as sponsor is what routes the result back to
            // DownloadCompleted.
            var request = new DownloadRequest { Sponsor = this, Task = task };
            App.DownloadTaskManager().StartTask(request);
        }

        #endregion

        #region Edit operator

        /// <summary>
        /// Back button. In local mode changes are saved before hiding. The control is only hidden,
        /// so the next Config must reset its state.
        /// </summary>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            if (_isLocal)
            {
                SaveExtInfo();
            }
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Writes the view model back only when HadChange finds a difference. It clears every
        /// existing item and appends new ones in view-model order, so a drag reorder alone also
        /// gets persisted.
        /// </summary>
        private void SaveExtInfo()
        {
            if (!HadChange())
            {
                return;
            }

            _extInfo.RemoveAll();

            // A null item collection is treated as empty here.
            var total = _relevantInfoViewModel.Items == null ? 0 : (int)_relevantInfoViewModel.Items.Count;
            for (var i = 0; i < total; ++i)
            {
                var info = _relevantInfoViewModel.Items[i];
                var type = info.Type;

                // add
                var item = _extInfo.CreateItem(type);
                // Every type gets a name. Attachments also store that same name as their
                // attachment name below.
                item.SetName(info.Name);

                switch (type)
                {
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeCourse:
                        item.SetCourseContentType(info.CourseContentType);
                        item.SetCourseId((uint) info.Id);
                        item.SetCourseGuid(info.Guid);
                        item.SetCourseLocationType(info.LocationType);
                        // The thumbnail URL comes from the item's image task, which the course
                        // picker may have replaced.
                        item.SetCourseThumbnailUrl(info.ImageTask.ImgUrl);
                        break;
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeText:
                        item.SetText(info.Content);
                        break;
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl:
                        item.SetUrl(info.Content);
                        break;
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeAttatchment:
                        item.SetAttatchmentName(info.Name);
                        item.SetAttatchmentMd5(info.Md5);
                        item.SetAttatchmentExtName(info.ExtName);
                        break;
                }
                _extInfo.Append(item);
            }

            _extInfo.Save();
            // The count is read back from the saved object rather than the view model.
            OnRelatedInfoCountChanged(_extInfo.Count());
        }

        /// <summary>
        /// Compares, position by position, items rebuilt from _extInfo against the view-model items
        /// using RelevantInfoItem.Equals. Example: stored [A,B] and view [B,A] have equal counts,
        /// but index 0 differs, so the result is true. Different counts return true immediately.
        /// </summary>
        private bool HadChange()
        {
            var oldItems = GetExtItemInfo(_extInfo);
            var count = (oldItems.Count);
            var newCount = _relevantInfoViewModel.Items.Count;

            var changed = false;
            if (count != newCount)
            {
                changed = true;
            }
            else
            {
                // Two empty lists count as unchanged.
                if (count == 0) return changed;

                for (var i = 0; i < count; i++)
                {
                    var oldInfo = oldItems[i];
                    var newInfo = _relevantInfoViewModel.Items[i];
                    if (!oldInfo.Equals(newInfo))
                    {
                        changed = true;
                        break;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Converts each stored ext item into a RelevantInfoItem for display or comparison; a null
        /// info gives an empty list. Because HadChange also calls this, each comparison requests
        /// course thumbnails too.
        /// </summary>
        private IList<RelevantInfoItem> GetExtItemInfo(DradarelCourseExtInfo info)
        {
            var items = new List<RelevantInfoItem>();
            if (info == null) return items;

            var total = info.Count();
            for (var i = 0; i < total; ++i)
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
                        item.Id = (int)extInfo.CourseId();
                        item.CourseContentType = extInfo.CourseContentType();
                        // Homework items use a local homework picture type with an empty URL,
                        // instead of the stored thumbnail URL.
                        if (item.CourseContentType == DradarelCourseContentType.Homework)
                        {
                            item.ImageTask.ImgUrl = string.Empty;
                            item.ImageTask.IsLocalPicture = true;
                            item.ImageTask.Type = ThumbnailType.HomeWork;
                        }
                        else
                        {
                            item.ImageTask.ImgUrl = extInfo.CourseThumbnailUrl();
                            item.ImageTask.IsLocalPicture = false;
                            item.ImageTask.Type = ThumbnailType.Course;
                        }

                        // Requests the thumbnail for the image task just configured.
                        ImageLoader.LoadImage(item.ImageTask);
                        break;
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeAttatchment:
                        item.Name = extInfo.AttatchmentName();
                        item.ExtName = extInfo.AttatchmentExtName();
                        item.Md5 = extInfo.AttatchmentMd5();
                        // The display text of an attachment is the name joined directly to the
                        // extension name, with no separator added.
                        item.Content = item.Name + item.ExtName;
                        break;
                    default:
                        break;
                }
                items.Add(item);
            }
            return items;
        }

       

        /// <summary>
        /// Enters delete-selection mode: multiple selection, no current selection, and drag turned
        /// off so taps select rather than drag. OnFinishInfo reverses these steps.
        /// </summary>
        private void OnEditInfo()
        {
            ChangeListBoxSelectionMode(true);
            ClearListSelected();
            EnableDragDrop(false);
        }

        /// <summary>
        /// A new behavior is created on each enable. Reordering is allowed, and a touch drag starts
        /// on tap down. Setting null removes dragging completely.
        /// </summary>
        private void EnableDragDrop(bool enable)
        {
            if (enable)
            {
                var behavior = new ListBoxDragDropBehavior
                {
                    AllowReorder = true
                };

                Telerik.Windows.DragDrop.DragDropManager.SetTouchDragTrigger(behavior, Telerik.Windows.DragDrop.TouchDragTrigger.TapDown);
                InfolistBox.DragDropBehavior = behavior;
            }
            else
            {
                InfolistBox.DragDropBehavior = null;
            }
        }

        /// <summary>
        /// Opens the new-item menu next to the toolbar's New button; a choice is handled by
        /// InfoSelector_OnSelectionChanged.
        /// </summary>
        private void OnNewInfo()
        {
            InfoPopup.PlacementTarget = InfoNewEditBar.NewButton;
            InfoPopup.IsOpen = true;
        }

        private void OnFinishInfo()
        {
            ChangeListBoxSelectionMode(false);
            ClearListSelected();
            EnableDragDrop(true);
        }

        /// <summary>
        /// Asks for confirmation before looking at the selection, so the prompt appears even when
        /// nothing is selected. After removal, selection mode and drag are restored as in
        /// OnFinishInfo.
        /// </summary>
        private void OnDeleteInfo()
        {
            if (MessageBox.Show(Application.Current.MainWindow, "所有选中的关联都会被删除。\n确定要删除吗？", "提示", MessageBoxButton.YesNo) ==
                MessageBoxResult.No)
            {
                return;
            }

            var selected = InfolistBox.SelectedItems;
            if (selected == null || selected.Count == 0) return;
            // A snapshot is taken because SelectedItems is the list box's live collection and
            // changes as items are removed.
            var selectedList = selected.Cast<RelevantInfoItem>().ToList();

            _relevantInfoViewModel.Remove(selectedList);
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
            // An index of -1 clears the selection in both single and multiple modes.
            InfolistBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Closes the menu and acts on the picked index in the order set by Config. Resetting the
        /// index to -1 at the end lets the same entry fire again next time.
        /// </summary>
        private void InfoSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InfoPopup.IsOpen = false;

            var selector = sender as ListBox;
            if (selector == null) return;

            var index = selector.SelectedIndex;
            if (index == -1) return;

            switch (index)
            {
                case 0:         // text info
                    var textInfo = new RelevantInfoItem { Type = DradarelCourseExtItemType.DradarelCourseExtItemTypeText };
                    AddWebSiteOrText(ref textInfo, true);
                    break;
                case 1:         // web site
                    var webSiteInfo = new RelevantInfoItem { Type = DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl };
                    AddWebSiteOrText(ref webSiteInfo, true);
                    break;
                case 2:         // course
                    // The picker reports back through RelevantCourseControl_OnRelateCourse;
                    // setting _addCourse makes that result an addition.
                    if (_courseUserType == DradarelClientType.Teacher)
                    {
                        relevantCourseControl.Visibility = Visibility.Visible;
                        relevantCourseControl.Config();
                        _addCourse = true;
                    }
                    else
                    {
                        var r = UploadAttatchmentWindow.Show();
                        if (r.Suc)
                        {
                            _relevantInfoViewModel.Add(r.FileName, r.Md5, r.ExtName);
                        }
                    }
                    break;
                case 3:         // attatchment
                    var result = UploadAttatchmentWindow.Show();
                    // show upload attatchment progress dialog
                    if (result.Suc)
                    {
                        _relevantInfoViewModel.Add(result.FileName, result.Md5, result.ExtName);
                    }
                    break;
                default:
                    break;
            }
            selector.SelectedIndex = -1;
        }

        /// <summary>
        /// Shared dialog for text and web address items. In add mode the dialog opens empty and a
        /// new item is created through the view model. In edit mode it opens with the item's name
        /// and content, and the passed item is changed in place. A cancelled dialog leaves
        /// everything unchanged.
        /// </summary>
        private void AddWebSiteOrText(ref RelevantInfoItem info, bool add)
        {
            // Web address items get one dialog label; every other type gets the text label.
            var tag = info.Type == DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl ? "网页" : "文本";
            var result = add ? RelatedTextInfoWindow.Show(tag, string.Empty, string.Empty)
                             : RelatedTextInfoWindow.Show(tag, info.Name, info.Content);

            if (result.Cancel) return;

            if (add)
            {
                _relevantInfoViewModel.Add(info.Type, result.Name, result.Content);
            }
            else
            {
                info.Name = result.Name;
                info.Content = result.Content;
            }
        }

        #endregion

        #region Colud / resource course operator

        /// <summary>
        /// The play button's Tag carries the item. Cloud courses are played by id and guid,
        /// school-library courses by id with an empty guid, and any other location type only shows
        /// a toast.
        /// </summary>
        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var info = button?.Tag as RelevantInfoItem;
            if (info == null) return;

            // play cloud
            if (info.LocationType == DradarelCourseLocationType.DradarelCourseLocationTypeCloud)
            {
                DoPlayCourse(PlayType.Cloud, info.CourseContentType, info.Name, null, 0, info.Id, info.Guid, false);
            }
            // play local resource
            else if (info.LocationType == DradarelCourseLocationType.DradarelCourseLocationTypeSchoolLibrary)
            {
                DoPlayCourse(PlayType.Resource, info.CourseContentType, info.Name, null, 0, info.Id, string.Empty, false);
            }
            else
            {
                ToastMessage("未知的关联课件类型");
            }
        }

        /// <summary>
        /// Packs the arguments into a CoursePlayInfo that is always flagged as a related course
        /// with no watch log, then raises PlayCourse for the host to handle.
        /// </summary>
        private void DoPlayCourse(PlayType type, DradarelCourseContentType contentType, string name,
            DradarelCourse course, int classId, int courseId, string guid, bool isNewCourse)
        {

            var info = new CoursePlayInfo
            {
                PlayType = type,
                ContentType = contentType,
                Name = name,
                Course = course,
                ClassId = classId,
                CourseId = courseId,
                Guid = guid,
                IsNewCourse = isNewCourse,
                IsRelatedCourse = true,
                NeedWatchLog = false
            };

            OnPlayCourse(info);
        }

        public event PlayCourseEventHandle PlayCourse;
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            PlayCourse?.Invoke(info);
        }

        /// <summary>
        /// Course picker callback. It continues only when the first argument is true, then adds a
        /// new course item or copies the picked course onto _infoItem. The copy shares the picker's
        /// ImageTask object rather than cloning it.
        /// </summary>
        private void RelevantCourseControl_OnRelateCourse(bool cancel, CourseInfosViewModel courseInfo, DradarelCourseLocationType type)
        {
            if (!cancel) return;

            if (_addCourse)
            {
                _relevantInfoViewModel.Add(courseInfo, type);
            }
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

        private void RelevantCourseControl_OnPlayCourse(CoursePlayInfo info)
        {
            OnPlayCourse(info);
        }

        private void ToastMessage(string msg)
        {
            ToastMsg(msg);
        }

        private void ToastMsg(string msg)
        {
            MsgToastControl.Toast(msg);
        }

        #endregion

        #region other controls operator
        
        /// <summary>
        /// The existing course item that the picker overwrites when _addCourse is false;
        /// OnModifyRefCourse sets it.
        /// </summary>
        private RelevantInfoItem _infoItem;

        /// <summary>
        /// Blocked while the toolbar is in edit mode, and allowed only for a teacher's local
        /// course. The picker is shown before the sender is checked, so with no item in the Tag it
        /// stays open while _addCourse keeps its old value.
        /// </summary>
        private void OnModifyRefCourse(object sender, RoutedEventArgs e)
        {
            if (InfoNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                return;
            }

            if (!_isLocal || _courseUserType != DradarelClientType.Teacher)
            {
                ToastMessage("只有教师本地课件才能修改.");
                return;
            }

            relevantCourseControl.Visibility = Visibility.Visible;
            relevantCourseControl.Config();
            _infoItem = (sender as Button)?.Tag as RelevantInfoItem;
            if (_infoItem == null) return;
            _addCourse = false;
        }

        /// <summary>
        /// Opens the item's content as a link; no validation is done here.
        /// </summary>
        private void OnOpenWebSite(object sender, RoutedEventArgs e)
        {
            var info = (sender as Button)?.Tag as RelevantInfoItem;
            if (info == null) return;
            Browser.OpenLink(info.Content);
        }

        /// <summary>
        /// Uses the same edit-mode and local-only guards as the other edit handlers, then edits the
        /// item in place through AddWebSiteOrText.
        /// </summary>
        private void OnEditWebSite(object sender, RoutedEventArgs e)
        {
            if (InfoNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                return;
            }

            if (!_isLocal)
            {
                ToastMessage("只有本地课件才能修改.");
                return;
            }

            var info = (sender as Button)?.Tag as RelevantInfoItem;
            if (info == null) return;
            AddWebSiteOrText(ref info, false);
        }

        /// <summary>
        /// Identical to OnEditWebSite; the item's own type decides the dialog label.
        /// </summary>
        private void OnEditText(object sender, RoutedEventArgs e)
        {
            if (InfoNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                return;
            }

            if (!_isLocal)
            {
                ToastMessage("只有本地课件才能修改.");
                return;
            }

            var info = (sender as Button)?.Tag as RelevantInfoItem;
            if (info == null) return;
            AddWebSiteOrText(ref info, false);
        }

        /// <summary>
        /// Suggests the name plus extension as the file name. An empty or whitespace path from the
        /// dialog counts as cancel. The download is identified by the stored MD5.
        /// </summary>
        private void OnDownloadAttatchment(object sender, RoutedEventArgs e)
        {
            if (InfoNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                return;
            }

            var info = (sender as Button)?.Tag as RelevantInfoItem;
            if (info == null) return;

            var fileName = info.Name + info.ExtName;
            var saveFile = FileFilterDialog.ExportAttatchmentFile(fileName, "保存", "所有文件|*.*");
            if (string.IsNullOrWhiteSpace(saveFile))
            {
                return;
            }
            DownloadAttatchmentWindow.Show(saveFile, info.Md5);
        }

        #endregion

        #region State

        /// <summary>
        /// While the toolbar is in edit mode, each selection change updates the number of items
        /// that delete would remove.
        /// </summary>
        private void InfolistBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (InfoNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                InfoNewEditBar.WillDeleteCount = InfolistBox.SelectedItems.Count;
            }
        }

        /// <summary>
        /// Retries with the guid, version and file stored by the remote Config.
        /// </summary>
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
        /// When loading is null, the waiting control's layout state is left as it was and only its
        /// visibility changes.
        /// </summary>
        private void ShowDetailWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                LoadWaiting.SetLayoutState((bool)loading);
            }
            LoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Loading and Failed both hide the detail list and show the waiting control, in its
        /// loading and failed forms respectively. Success shows the list and hides the waiting
        /// control.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowDetailLayout(false);
                    ShowDetailWaiting(true, true);
                    break;
                case LoadState.Failed:
                    ShowDetailLayout(false);
                    ShowDetailWaiting(true, false);
                    break;
                case LoadState.Success:
                    ShowDetailLayout(true);
                    ShowDetailWaiting(false);
                    break;
            }
        }

        #endregion

        #region Event

        public event RelatedInfoCountChangedEventHandle RelatedInfoCountChanged;
        /// <summary>
        /// Raised by SaveExtInfo after a save, with the saved item count.
        /// </summary>
        protected virtual void OnRelatedInfoCountChanged(int count)
        {
            RelatedInfoCountChanged?.Invoke(count);
        }

        #endregion

        #region New Related Item

        /// <summary>
        /// Row model for the new-item menu; only its text is shown.
        /// </summary>
        public class NewRelatedItem
        {
            public string Text { get; set; }
        }

        #endregion

        /// <summary>
        /// Marks stylus down on the play button as handled, so the event stops routing to parent
        /// elements.
        /// </summary>
        private void PlayButton_StylusDown(object sender, System.Windows.Input.StylusDownEventArgs e)
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Dialog result that carries a Name alongside the inherited text-input result fields.
    /// </summary>
    public class RelatedTextInfoResult : TextInputResult
    {
        public String Name { get; set; }
    }
}
