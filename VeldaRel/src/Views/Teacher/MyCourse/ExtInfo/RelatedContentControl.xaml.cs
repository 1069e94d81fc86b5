/*
 * Shows a course's list of related items (text, web address, micro-course and attachment) and, for
 * a locally held course, lets the user add, edit, reorder and delete them. The first Config
 * overload takes an in-memory ext info object: it opens editing and drag reordering, and on
 * go-back SaveExtInfo writes the list back into that object. The second overload takes guid,
 * version and file, downloads the ext info, then fills the list without editing. Both paths feed
 * one RelevantInfoListViewModel that backs the edit toolbar and the list box. Playing a related
 * course opens a player view through ViewManager, kept until that player raises its Goback.
 */
using VeldaRel.Bridger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.Download;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Business.Enum;
using VeldaRel.Business.ResourceDownload;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Utils.ImageLoad;
using VeldaRel.ViewModel.Course;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views.Common.Play;
using VeldaRel.Views.Common.VideoImport;
using VeldaRel.Views.Container;
using VeldaRel.Views.Teacher.Resource;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;

namespace VeldaRel.Views.Teacher.MyCourse.ExtInfo
{
    /// <summary>
    /// 相关内容设置/显示的控件 - 文字、网址、微课、附件
    /// </summary>
    public partial class RelatedContentControl
    {
        /// <summary>
        /// Entry in the "add" popup; its position in the list decides what
        /// InfoSelector_OnSelectionChanged adds.
        /// </summary>
        public class NewRelatedItem
        {
            public string Text { get; set; }
        }

        /// <summary>
        /// Shared by the edit toolbar and the item list; each Config resets it so items from a
        /// previous course do not accumulate.
        /// </summary>
        private readonly RelevantInfoListViewModel _relevantInfoViewModel = new RelevantInfoListViewModel();

        /// <summary>
        /// True only after the ext-info Config overload; it gates saving on go-back, drag
        /// reordering and the edit handlers.
        /// </summary>
        private bool _isLocal;

        /// <summary>
        /// Set only by the local Config; SaveExtInfo rebuilds its items from the view model.
        /// </summary>
        private DradarelCourseExtInfo _extInfo;

        /// <summary>
        /// _guid, _version and _file are kept from the remote Config so LoadWaiting_OnTryLoad can
        /// restart the same download.
        /// </summary>
        private string _guid;

        private long _version;

        private string _file;

        /// <summary>
        /// Tells RelevantCourseControl_OnRelateCourse whether to append a new course item (true) or
        /// overwrite _infoItem (false).
        /// </summary>
        private bool _addCourse;

        /// <summary>
        /// Stays Guest until a Config call sets it; it decides the popup options and who may modify
        /// course items.
        /// </summary>
        private DradarelClientType _clientType = DradarelClientType.Guest;

        /// <summary>
        /// Created on first video play and set back to null when that player goes back, so the next
        /// play creates a new one.
        /// </summary>
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;

        private PlayerViewer _playerViewer;

        /// <summary>
        /// Course item picked for modification in OnModifyRefCourse and overwritten when the course
        /// selector reports back.
        /// </summary>
        private RelevantInfoItem _infoItem;

        public RelatedContentControl()
        {
            InitializeComponent();

            // Both elements bind to the same view model, so toolbar actions and list contents stay
            // in step.
            InfoNewEditBar.DataContext = _relevantInfoViewModel;
            InfolistBox.DataContext = _relevantInfoViewModel;
        }

        /// <summary>
        /// Runs once per download task. On failure a toast is shown and the layout offers a retry.
        /// If the store has nothing under _guid, the method also returns without changing
        /// the layout.
        /// </summary>
        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                ToastMessage("关联内容下载失败。\r\n" + errorDescription);
                ShowLoadStateLayout(LoadState.Repeat);
            }
            else
            {
                // The stored ext info is looked up by _guid, the value from the remote Config, not
                // taken from the task.
                var extInfo = DradarelCourseExtInfoManager.Instance().Find(_guid);
                if (extInfo == null)
                    return;

                ShowLoadStateLayout(LoadState.Complete);
                // Fills the list with _isLocal false, which the remote Config has set.
                SetExtInfo(extInfo);
            }
        }

        /// <summary>
        /// Local mode: editing and drag reordering are enabled, and the list shows the given object
        /// without any download. Teachers get four add options, other users two.
        /// </summary>
        public void Config(DradarelCourseExtInfo info, DradarelClientType userType)
        {
            MsgToastControl.Visibility = Visibility.Collapsed;
            _isLocal = true;
            _clientType = userType;
            _extInfo = info;

            EnableDragDrop(_isLocal);
            InfoNewEditGird.Visibility = _isLocal ? Visibility.Visible : Visibility.Collapsed;

            // Order matters: indexes 0 and 1 always mean text and web address, and 2 and 3 are the
            // teacher-only micro-course and attachment.
            var items = new List<NewRelatedItem> { new NewRelatedItem { Text = "关联文本" }, new NewRelatedItem { Text = "关联网址" } };
            if (_clientType == DradarelClientType.Teacher)
            {
                items.Add(new NewRelatedItem {Text = "关联微课"});
                items.Add(new NewRelatedItem {Text = "关联附件"});
            }

            RelateInfoListBox.ItemsSource = items;

            // Local data is already at hand, so the detail grid is shown at once.
            ShowLoadStateLayout(LoadState.Complete);

            _relevantInfoViewModel.Reset();
            _relevantInfoViewModel.SetCourseUserType(userType);
            _relevantInfoViewModel.Add(_extInfo);
        }

        /// <summary>
        /// Remote mode: the new/edit grid is hidden and drag reordering is off; the list fills only
        /// when the download completes.
        /// </summary>
        public void Config(string guid, long version, string file, DradarelClientType userType)
        {
            MsgToastControl.Visibility = Visibility.Collapsed;
            _clientType = userType;
            _isLocal = false;
            _guid = guid;
            _version = version;
            _file = file;

            EnableDragDrop(_isLocal);
            InfoNewEditGird.Visibility = Visibility.Collapsed;

            _relevantInfoViewModel.Reset();
            _relevantInfoViewModel.SetIsLocal(false);

            ShowExtInfo(guid, version, file);
        }

        /// <summary>
        /// If starting the download throws, the exception is only logged and the layout stays in
        /// the Loading state.
        /// </summary>
        private void ShowExtInfo(string guid, long version, string file)
        {
            try
            {
                ShowLoadStateLayout(LoadState.Loading);
                StartDownloadExtInfo(guid, version, file);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void SetExtInfo(DradarelCourseExtInfo info)
        {
            // Reset comes first so the downloaded items replace, rather than join, any earlier
            // items.
            _relevantInfoViewModel.Reset();
            _relevantInfoViewModel.SetIsLocal(_isLocal);
            _relevantInfoViewModel.SetCourseUserType(_clientType);
            _relevantInfoViewModel.Add(info);
        }

        private void StartDownloadExtInfo(string guid, long version, string file)
        {
            // The version is cast to int for the download task.
            var task = new FcExtInfoDownloadTask(guid, (int)version, file, DradarelDownloader.Instance());
            task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
            task.Start();
        }

        #region Goback

        public event Action Goback;

        protected virtual void OnGoback()
        {
            if (Goback != null)
                Goback();
        }

        /// <summary>
        /// Back-button handler: in local mode the list is saved before Goback is raised, so
        /// listeners see the saved data.
        /// </summary>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            if (_isLocal)
            {
                SaveExtInfo();
            }
            OnGoback();
        }

        #endregion

        #region New,Edit,Delete

        /// <summary>
        /// Skips all work when HadChange finds no difference, so neither Save nor the count event
        /// runs. Otherwise it clears _extInfo and appends one new ext item per view-model item in
        /// list order, which is how drag reordering gets stored.
        /// </summary>
        private void SaveExtInfo()
        {
            if (!HadChange())
                return;

            _extInfo.RemoveAll();
            var items = _relevantInfoViewModel.Items;
            if (items != null)
            {
                var count = items.Count;
                for (var i = 0; i < count; i++)
                {
                    var item = items[i];
                    var info = Create(item);
                    _extInfo.Append(info);
                }
            }

            _extInfo.Save();
            OnRelatedInfoCountChanged(_extInfo.Count());
        }

        /// <summary>
        /// Turns a view-model item into an ext item of the same type; fields that do not belong to
        /// that type are not copied.
        /// </summary>
        private DradarelCourseExtItemInfo Create(RelevantInfoItem info)
        {
            var type = info.Type;
            var extItem = _extInfo.CreateItem(type);
            extItem.SetName(info.Name);
            switch (type)
            {
                case DradarelCourseExtItemType.DradarelCourseExtItemTypeCourse:
                    extItem.SetCourseContentType(info.CourseContentType);
                    // Course ids are kept as int in the view model and as uint in the ext item.
                    extItem.SetCourseId((uint)info.Id);
                    extItem.SetCourseGuid(info.Guid);
                    extItem.SetCourseLocationType(info.LocationType);
                    // For homework items this URL is the empty string that the reverse Create set.
                    extItem.SetCourseThumbnailUrl(info.ImageTask.ImgUrl);
                    break;
                case DradarelCourseExtItemType.DradarelCourseExtItemTypeText:
                    extItem.SetText(info.Content);
                    break;
                case DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl:
                    extItem.SetUrl(info.Content);
                    break;
                case DradarelCourseExtItemType.DradarelCourseExtItemTypeAttatchment:
                    // Attachments store the name twice: through SetName above and as the
                    // attachment name.
                    extItem.SetAttatchmentName(info.Name);
                    extItem.SetAttatchmentMd5(info.Md5);
                    extItem.SetAttatchmentExtName(info.ExtName);
                    break;
            }
            return extItem;
        }

        /// <summary>
        /// Rebuilds view-model items from _extInfo and compares them by index using
        /// RelevantInfoItem.Equals. A reorder also counts: stored [A, B] against shown [B, A] has
        /// equal counts, but index 0 gives A versus B, so the result is true. Building the
        /// comparison list also starts thumbnail loads for course items.
        /// </summary>
        private bool HadChange()
        {
            var itemInfo = GetExtItemInfo(_extInfo);
            var oldCount = itemInfo.Count;
            var newCount = _relevantInfoViewModel.Items.Count;
            var hadChange = false;
            if (oldCount != newCount)
            {
                hadChange = true;
            }
            else if (oldCount > 0)
            {
                for (var i = 0; i < oldCount; i++)
                {
                    var oldInfo = itemInfo[i];
                    var newInfo = _relevantInfoViewModel.Items[i];
                    if (!oldInfo.Equals(newInfo))
                    {
                        hadChange = true;
                        break;
                    }
                }
            }
            return hadChange;
        }

        /// <summary>
        /// A null ext info gives an empty list, which makes HadChange compare against zero items.
        /// </summary>
        private IList<RelevantInfoItem> GetExtItemInfo(DradarelCourseExtInfo info)
        {
            var infos = new List<RelevantInfoItem>();
            if (info == null)
                return infos;

            var count = info.Count();
            for (var i = 0; i < count; i++)
            {
                var extItem = info.Item(i);
                var relateItem = Create(extItem);
                infos.Add(relateItem);
            }
            return infos;
        }

        /// <summary>
        /// Reverse of the other Create: reads an ext item into a new view-model item and starts its
        /// thumbnail load for course types.
        /// </summary>
        private RelevantInfoItem Create(DradarelCourseExtItemInfo extItem)
        {
            var infoItem = new RelevantInfoItem();
            var type = extItem.Type();
            infoItem.Type = type;
            infoItem.Name = extItem.Name();
            switch (type)
            {
                case DradarelCourseExtItemType.DradarelCourseExtItemTypeText:
                    infoItem.Content = extItem.Text();
                    break;
                case DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl:
                    infoItem.Content = extItem.Url();
                    break;
                case DradarelCourseExtItemType.DradarelCourseExtItemTypeCourse:
                    var locationType = extItem.CourseLocationType();
                    infoItem.LocationType = locationType;
                    infoItem.Guid = extItem.CourseGuid();
                    infoItem.Id = (int)extItem.CourseId();
                    infoItem.CourseContentType = extItem.CourseContentType();

                    // Homework has no remote thumbnail and uses a local homework picture instead.
                    if (infoItem.CourseContentType == DradarelCourseContentType.Homework)
                    {
                        infoItem.ImageTask.ImgUrl = string.Empty;
                        infoItem.ImageTask.IsLocalPicture = true;
                        infoItem.ImageTask.Type = ThumbnailType.HomeWork;
                    }
                    else
                    {
                        infoItem.ImageTask.ImgUrl = extItem.CourseThumbnailUrl();
                        infoItem.ImageTask.IsLocalPicture = false;
                        infoItem.ImageTask.Type = ThumbnailType.Course;
                    }
                    ImageLoader.LoadImage(infoItem.ImageTask);
                    break;
                case DradarelCourseExtItemType.DradarelCourseExtItemTypeAttatchment:
                    // The attachment name replaces the generic name, and Content joins name and
                    // extension; for example Name "notes" with ExtName ".pdf" gives "notes.pdf".
                    infoItem.Name = extItem.AttatchmentName();
                    infoItem.ExtName = extItem.AttatchmentExtName();
                    infoItem.Md5 = extItem.AttatchmentMd5();
                    infoItem.Content = infoItem.Name + infoItem.ExtName;
                    break;
            }
            return infoItem;
        }

        /// <summary>
        /// Edit mode uses multiple selection for batch delete; drag is turned off so taps select
        /// items instead of starting a drag.
        /// </summary>
        private void InfoNewEditBar_OnEdit()
        {
            ChangeListBoxSelectionMode(true);
            ClearListSelected();
            EnableDragDrop(false);
        }

        private void EnableDragDrop(bool enable)
        {
            if (enable)
            {
                // Allows reordering within the list, with a touch tap-down starting the drag.
                var b = new ListBoxDragDropBehavior { AllowReorder = true };
                DragDropManager.SetTouchDragTrigger(b, TouchDragTrigger.TapDown);
                InfolistBox.DragDropBehavior = b;
            }
            else
            {
                InfolistBox.DragDropBehavior = null;
            }
        }

        private void InfoNewEditBar_OnNew()
        {
            // The add-options popup is placed at the toolbar's New button.
            InfoPopup.PlacementTarget = InfoNewEditBar.NewButton;
            InfoPopup.IsOpen = true;
        }

        /// <summary>
        /// Leaving edit mode restores single selection and turns drag reordering back on.
        /// </summary>
        private void InfoNewEditBar_OnFinish()
        {
            ChangeListBoxSelectionMode(false);
            ClearListSelected();

            EnableDragDrop(true);
        }

        private void InfoNewEditBar_OnDelete()
        {
            // Nothing is removed unless the user confirms with Yes.
            var result = MessageBox.Show(Application.Current.MainWindow, "所有选中的关联都会被删除。\n确定要删除吗？", "提示", MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            var selectedItems = InfolistBox.SelectedItems;
            //Remove会改变集合的Count，所以不能直接根据index从大到小的顺序直接删除
            //在此，先将选中的ListBoxItem转换成list，再根据list进行删除操作
            var remmoveInfoItems = selectedItems.Cast<RelevantInfoItem>().ToList();
            _relevantInfoViewModel.Remove(remmoveInfoItems);

            ChangeListBoxSelectionMode(false);
            ClearListSelected();
            EnableDragDrop(true);
            // Returns the toolbar to its non-editing state after the delete.
            InfoNewEditBar.Reset();
        }

        private void ChangeListBoxSelectionMode(bool multi)
        {
            InfolistBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        private void ClearListSelected()
        {
            // Index -1 clears every selection, including a multiple selection.
            InfolistBox.SelectedIndex = -1;
        }

        /// <summary>
        /// The popup option index maps to the list built in Config; for teachers index 2 opens the
        /// course selector in add mode.
        /// </summary>
        private void InfoSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The popup closes before the choice is handled, even when the selection was cleared.
            InfoPopup.IsOpen = false;

            var list = sender as ListBox;
            if (list == null) return;

            var index = list.SelectedIndex;
            if (index == -1)
                return;

            switch (index)
            {
                case 0:
                    AddText();
                    break;
                case 1:
                    AddUrl();
                    break;
                case 2:
                    if (_clientType == DradarelClientType.Teacher)
                    {
                        RelevantCourseControl.Visibility = Visibility.Visible;
                        RelevantCourseControl.Config();
                        _addCourse = true;
                    }
                    else
                    {
                        AddAttatchmentFile();
                    }
                    break;
                case 3:
                    AddAttatchmentFile();
                    break;
            }

            // Clearing the selection lets the same option fire again next time; the
            // SelectionChanged this raises returns early at the -1 check.
            list.SelectedIndex = -1;
        }

        private void AddText()
        {
            var info = new RelevantInfoItem {Type = DradarelCourseExtItemType.DradarelCourseExtItemTypeText};
            AddWebSiteOrText(ref info, true);
        }

        private void AddUrl()
        {
            var info = new RelevantInfoItem {Type = DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl};
            AddWebSiteOrText(ref info, true);
        }

        /// <summary>
        /// The attachment is added only when the upload window reports success.
        /// </summary>
        private void AddAttatchmentFile()
        {
            var result = UploadAttatchmentWindow.Show();
            if (result.Suc)
            {
                _relevantInfoViewModel.Add(result.FileName, result.Md5, result.ExtName);
            }
        }

        /// <summary>
        /// With add true, an empty dialog is shown and a new item is appended; with add false, the
        /// dialog is filled from info and the same item object is changed in place. Cancelling
        /// leaves everything unchanged.
        /// </summary>
        private void AddWebSiteOrText(ref RelevantInfoItem info, bool add)
        {
            // Dialog label: web-address items get "网页", everything else "文本".
            var kind = info.Type == DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl ? "网页" : "文本";
            var result = add ?
                RelatedTextInfoWindow.Show(kind, string.Empty, string.Empty) :
                RelatedTextInfoWindow.Show(kind, info.Name, info.Content);
            if (result.Cancel)
            {
                return;
            }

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

        #region PlayCourse

        /// <summary>
        /// The clicked button's Tag carries the item; items with no known location are refused with
        /// a toast.
        /// </summary>
        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            var info = ((Button) sender).Tag as RelevantInfoItem;
            if (info == null) return;

            if (info.LocationType == DradarelCourseLocationType.DradarelCourseLocationTypeNone)
            {
                ToastMessage("未知的关联课件类型");
                return;
            }

            var cpi = new CoursePlayInfo
                {
                    ContentType = info.CourseContentType,
                    Name = info.Name,
                    Course = null,
                    ClassId = 0,
                    CourseId = info.Id,
                    IsNewCourse = false,
                    IsRelatedCourse = true,
                    NeedWatchLog = false
                };
            // Cloud courses play by guid; school-library courses play as a resource with an empty
            // guid and rely on CourseId. Other location types leave PlayType and Guid unset.
            if (info.LocationType == DradarelCourseLocationType.DradarelCourseLocationTypeCloud)
            {
                cpi.PlayType = PlayType.Cloud;
                cpi.Guid = info.Guid;
            }
            else if (info.LocationType == DradarelCourseLocationType.DradarelCourseLocationTypeSchoolLibrary)
            {
                cpi.PlayType = PlayType.Resource;
                cpi.Guid = string.Empty;
            }
            OnPlayCourse(cpi);
        }

        /// <summary>
        /// Video content goes to the Baidu video player, every other content type to the general
        /// player.
        /// </summary>
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                ShowBaiduVideoPlayer();
                _baiduVideoPlayerViewer.OpenVideoCourse(_clientType, info);
            }
            else
            {
                ShowPlayerViewer();
                _playerViewer.OpenCourse(_clientType, info);
            }

        }

        /// <summary>
        /// Created only when none exists, so repeated plays reuse the open viewer.
        /// </summary>
        private void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = ViewManager.Instance().Add<BaiduVideoPlayerViewer>();
                _baiduVideoPlayerViewer.Goback += _baiduVideoPlayerViewer_Goback;
            }
        }

        /// <summary>
        /// Unsubscribes and removes the view before dropping the reference, so the next play builds
        /// a new viewer.
        /// </summary>
        private void _baiduVideoPlayerViewer_Goback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            _baiduVideoPlayerViewer.Goback -= _baiduVideoPlayerViewer_Goback;
            ViewManager.Instance().Remove(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer = null;
        }

        private void ShowPlayerViewer()
        {
            if (_playerViewer == null)
            {
                _playerViewer = ViewManager.Instance().Add<PlayerViewer>();
                _playerViewer.Goback += PlayerViewer_OnGoback;
            }
        }

        private void PlayerViewer_OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            RemovePlayer();
        }

        /// <summary>
        /// The null check makes a second call do nothing.
        /// </summary>
        private void RemovePlayer()
        {
            if (_playerViewer != null)
            {
                ViewManager.Instance().Remove(_playerViewer);
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }

        #endregion

        #region ModifyCourse

        /// <summary>
        /// Proceeds only when the cancel argument is true. In add mode the chosen course becomes a
        /// new item; otherwise its name, ids, thumbnail, content type and location overwrite
        /// _infoItem.
        /// </summary>
        private void RelevantCourseControl_OnRelateCourse(bool cancel, CourseInfosViewModel courseInfo, DradarelCourseLocationType type)
        {
            if (!cancel)
                return;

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

        /// <summary>
        /// Courses previewed from the selector use the same player routing as list items.
        /// </summary>
        private void RelevantCourseControl_OnPlayCourse(CoursePlayInfo info)
        {
            OnPlayCourse(info);
        }

        #endregion

        private void ToastMessage(string msg)
        {
            MsgToastControl.Toast(msg);
        }

        /// <summary>
        /// Ignored while the toolbar is editing; only teachers with a local course may swap a
        /// course item, and the selector opens in modify mode.
        /// </summary>
        private void OnModifyRefCourse(object sender, RoutedEventArgs e)
        {
            if (InfoNewEditBar.State == ToolbarState.Editing)
                return;

            if (_isLocal && _clientType == DradarelClientType.Teacher)
            {
                RelevantCourseControl.Visibility = Visibility.Visible;
                RelevantCourseControl.Config();

                _infoItem = ((Button)sender).Tag as RelevantInfoItem;
                if (_infoItem == null) return;
                _addCourse = false;
            }
            else
            {
                ToastMessage("只有教师本地课件才能修改.");
            }
        }

        /// <summary>
        /// The item's Content holds the address that is opened.
        /// </summary>
        private void OnOpenWebSite(object sender, RoutedEventArgs e)
        {
            var info = ((Button)sender).Tag as RelevantInfoItem;
            if (info == null) return;

            Browser.OpenLink(info.Content);
        }

        /// <summary>
        /// Same edit flow as OnEditText, for web-address items; it is blocked while editing and
        /// outside local mode.
        /// </summary>
        private void OnEditWebSite(object sender, RoutedEventArgs e)
        {
            if (InfoNewEditBar.State == ToolbarState.Editing)
                return;

            if (_isLocal)
            {
                var info = ((Button)sender).Tag as RelevantInfoItem;
                if (info == null) return;
                AddWebSiteOrText(ref info, false);
            }
            else
            {
                ToastMessage("只有本地课件才能修改.");
            }
        }

        private void OnEditText(object sender, RoutedEventArgs e)
        {
            if (InfoNewEditBar.State == ToolbarState.Editing)
                return;

            if (_isLocal)
            {
                var info = ((Button)sender).Tag as RelevantInfoItem;
                if (info == null) return;
                AddWebSiteOrText(ref info, false);
            }
            else
            {
                ToastMessage("只有本地课件才能修改.");
            }
        }


        /// <summary>
        /// Suggests the name plus extension as the file name; a blank path means the dialog was
        /// cancelled, and the download is requested by the item's Md5.
        /// </summary>
        private void OnDownloadAttatchment(object sender, RoutedEventArgs e)
        {
            if (InfoNewEditBar.State == ToolbarState.Editing)
                return;

            var info = ((Button) sender).Tag as RelevantInfoItem;
            if (info == null) return;

            var path = FileFilterDialog.ExportAttatchmentFile(info.Name + info.ExtName, "保存", "所有文件|*.*");
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }
            var request = new AttatchmentDownloadRequester(path, info.Md5);
            request.Start();
        }

        /// <summary>
        /// Only in edit mode does the toolbar show how many items a delete would remove.
        /// </summary>
        private void InfolistBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (InfoNewEditBar.State == ToolbarState.Editing)
            {
                InfoNewEditBar.WillDeleteCount = InfolistBox.SelectedItems.Count;
            }
        }

        /// <summary>
        /// Retry after a failed download reuses the guid, version and file stored by the remote
        /// Config.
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
        /// The detail grid shows only for Complete; any other state hides it and leaves LoadWaiting
        /// to show that state.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            ShowDetailLayout(state == LoadState.Complete);
            LoadWaiting.State = state;
        }

        public event RelatedInfoCountChangedEventHandle RelatedInfoCountChanged;

        protected virtual void OnRelatedInfoCountChanged(int count)
        {
            // The handler is copied to a local first, so a handler removed after the null check is
            // not invoked through a null reference.
            var handle = RelatedInfoCountChanged;
            if (handle != null) handle(count);
        }

        private void PlayButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true; //不响应此事件，防止Brander显示出来
        }
    }
}
