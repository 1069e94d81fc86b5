/*
 * Loads the list of user guide videos and lets the user pick one to watch. Show makes the control
 * visible and either shows the cached list or starts loading it. Loading is a chain of business
 * commands: the root URL list is fetched and cached first when missing, and then the guide list is
 * requested. The guide list is mapped into GuideInfo items with asynchronously loaded cover
 * images. Failures switch to a retry state and show a toast. Picking a guide raises WatchGuide and
 * then Complete, and the owner handles both events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Utils.ImageLoad;
using VeldaRel.ViewModel.Account;
using VeldaRel.Views.Common.Notice;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// UserGuideControl.xaml 的交互逻辑
    /// </summary>
    public partial class UserGuideControl : UserControl
    {
        /// <summary>
        /// Acts as the cache between calls to Show: its Loaded flag is set only after a guide list
        /// has been converted without error.
        /// </summary>
        private readonly GuideViewModel _guideViewModel = new GuideViewModel();

        public UserGuideControl()
        {
            InitializeComponent();

            GuideListBox.DataContext = _guideViewModel;
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
            // A list that is already loaded is shown again without a new request.
            if (_guideViewModel.Loaded)
            {
                SetGetGuideListState(LoadState.Complete);
            }
            else
            {
                SetGetGuideListState(LoadState.Loading);
                PostNewCommand();
            }
        }

        public void Hide()
        {
            // Hide only raises Complete and does not change Visibility itself, so the listener of
            // Complete must hide the control.
            OnComplete();
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            var handler = Complete;
            if (handler != null) handler();
        }

        #region 界面层


        private void ShowGuideList(bool visible)
        {
            GuideListBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }


        private void ShowLoadingWaiting(bool visible, bool? loading = null)
        {
            // Passing null for loading leaves the waiting control's current state unchanged and
            // only toggles its visibility.
            if (loading != null) LoadingWaiting.State = loading.Value ? LoadState.Loading : LoadState.Repeat;
            LoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SetGetGuideListState(LoadState state)
        {
            // States other than Loading, Repeat and Complete leave the layout unchanged.
            switch (state)
            {
                case LoadState.Loading:
                    ShowGuideList(false);
                    ShowLoadingWaiting(true, true);
                    break;
                case LoadState.Repeat:
                    ShowGuideList(false);
                    ShowLoadingWaiting(true, false);
                    break;
                case LoadState.Complete:
                    ShowGuideList(true);
                    ShowLoadingWaiting(false);
                    break;
            }
        }

        #endregion


        #region 数据层


        private void PostNewCommand()
        {
            // The guide list command can only run after the root URL list is cached, so a missing
            // root list is fetched first and this method is called again from its result handler.
            if (PublicBusiness.RootUrlListModel == null)
            {
                var command = new CommandOfGetRootUrlList();
                command.NotifyResult += GetRootUrlList_NotifyResult;
                BusinessCommandManager.Start(command);
            }
            else
            {
                var command = new CommandOfGetUserGuideList();
                command.NotifyResult += GetUserGuideList_NotifyResult;
                BusinessCommandManager.Start(command);
            }
        }

        private void GetRootUrlList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                SetGetGuideListState(LoadState.Repeat);
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // Caching the root list here makes the second PostNewCommand call take the guide list
            // branch instead of looping.
            PublicBusiness.RootUrlListModel = (RootUrlListModel) cmd.Model;

            PostNewCommand();
        }

        private void GetUserGuideList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                SetGetGuideListState(LoadState.Repeat);
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // The list layout is shown before the data is parsed, so an empty list or a conversion
            // error still leaves the retry view hidden.
            SetGetGuideListState(LoadState.Complete);

            List<UserGuideInfo> userGuideInfos = (List<UserGuideInfo>) cmd.Model;
            // Old items are cleared on every successful load, so a reload replaces the list rather
            // than appending to it.
            _guideViewModel.Reset();

            if (userGuideInfos == null || userGuideInfos.Count == 0)
            {
                ToastMessage("暂无用户指南.");
            }
            else
            {
                try
                {
                    // CourseGuid is VideoUrl with its last four characters removed, so "intro.mp4"
                    // gives "intro". A null VideoUrl or one shorter than four characters throws,
                    // the exception is caught below, and items added before that point remain in
                    // the list.
                    foreach (
                        var guideInfo in
                            userGuideInfos.Select(userGuideInfo => new GuideInfo
                            {
                                Id = userGuideInfo.Id,
                                Name = userGuideInfo.Name,
                                CourseVersion = (int) userGuideInfo.Version,
                                VideoUrl = userGuideInfo.VideoUrl,
                                CourseGuid = userGuideInfo.VideoUrl.Substring(0, userGuideInfo.VideoUrl.Length - 4),
                                ImageTask = new ImageTask() {ImgUrl = userGuideInfo.PicUrl, Image = SiteConst.CourseDefaultPicture}
                            }))
                    {
                        // The image task starts with the default course picture, and ImageLoader
                        // fetches PicUrl into it.
                        ImageLoader.LoadImage(guideInfo.ImageTask);
                        _guideViewModel.Items.Add(guideInfo);
                    }

                    // Reached only when every item converted without error; otherwise Loaded stays
                    // false and the next Show requests the list again.
                    _guideViewModel.Loaded = true;
                }
                catch (Exception excp)
                {
                    LogHelper.WriteException(excp);
                }
            }
        }

        #endregion


        /// <summary>
        /// Retry from the waiting control restarts the full chain, including the root URL check.
        /// </summary>
        private void LoadingWaiting_OnTryLoad()
        {
            SetGetGuideListState(LoadState.Loading);

            PostNewCommand();
        }

        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // Each play button carries its GuideInfo in Tag; a button without one does nothing.
            var guideInfo = ((Button) sender).Tag as GuideInfo;
            if (guideInfo == null)
                return;

            OnWatchGuide(guideInfo.VideoUrl, guideInfo.CourseVersion, guideInfo.Name, guideInfo.CourseGuid);

            // Raises WatchGuide before Complete, so a listener can start playback before the guide
            // panel is dismissed.
            Hide();
        }

        public void ToastMessage(string message)
        {
            Toaster.Toast(this, message, false, 0, 200, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        public event WatchGuideEventHandle WatchGuide;

        protected virtual void OnWatchGuide(string url, int contentVersion, string name, string guid)
        {
            var handler = WatchGuide;
            if (handler != null) handler(url, contentVersion, name, guid);
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the element this handler is attached to dismisses the guide panel through
            // Complete.
            Hide();
        }
    }
}
