/*
 * Shows the details of a teacher's finished activity, either from an activity object passed in or
 * by downloading it by id. The id path resets the shared view model, posts
 * CommandOfGetActivityDownload, starts an FcActivityDownloadTask from the returned file info, and
 * once the download ends reads the activity back from the cache by its Guid. Both paths end by
 * handing the activity to the view model and showing the total and detail layouts. Clicking a list
 * item opens a question-total view through ViewManager, which is removed again when it raises
 * Complete.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Download;
using VeldaRel.Business.Account;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.Component.Waiting;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;
using VeldaRel.ViewModel.Activity;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Container;

namespace VeldaRel.Views.Common.ClassTest.Teacher
{
    /// <summary>
    /// TeacherActivityHistoryDetailControl.xaml 的交互逻辑
    /// </summary>
    public partial class TeacherActivityHistoryDetailControl : UserControl
    {
        /// <summary>
        /// Shared DataContext of WholeGrid and ActivityRecordInfoControl; both Config overloads and
        /// going back call Reset on it, so it holds only one activity at a time.
        /// </summary>
        private readonly ActivityDetailViewModel _activityDetailViewModel = new ActivityDetailViewModel();
        private TeacherActivityQuestionAnswerTotalControl _activityQuestionTotalControl;
        /// <summary>
        /// Kept so the retry handlers can post the download command again; it stays 0 until
        /// Config(int) is called with a positive id.
        /// </summary>
        private int _id;

        public TeacherActivityHistoryDetailControl()
        {
            InitializeComponent();

            WholeGrid.DataContext = _activityDetailViewModel;
            ActivityRecordInfoControl.DataContext = _activityDetailViewModel;
        }

        /// <summary>
        /// On failure it toasts the error and leaves the loading layout. On success it reads the
        /// activity from the cache by the Guid stored in GetActivityDownload_NotifyResult, which is
        /// assigned before the task starts; if the cache has no such activity, the layout is left
        /// unchanged.
        /// </summary>
        void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                Toaster.Toast(this, "下载失败。\r\n" + errorDescription);
                return;
            }
            DradarelActivity activity = App.CacheActivityManager().Find(_activityDetailViewModel.Guid);
            if (activity == null) return;
            ShowTotalLayout(LoadState.Complete);
            ShowTestLayout(LoadState.Complete);
            _activityDetailViewModel.SetActivity(activity);
        }

        /// <summary>
        /// A null activity returns without touching the current state. Otherwise the activity is
        /// set directly, with no command or download, and both layouts switch to Complete.
        /// </summary>
        public void Config(DradarelActivity activity)
        {
            if (activity == null)
                return;
            _activityDetailViewModel.Reset();

            ShowTotalLayout(LoadState.Loading);
            
            _activityDetailViewModel.SetActivity(activity);
            ShowTotalLayout(LoadState.Complete);
            ShowTestLayout(LoadState.Complete);
        }

        /// <summary>
        /// Ids of zero or less are ignored. IsCloud is set after Reset, so it is true when the flag
        /// is later passed to the question-total control.
        /// </summary>
        public void Config(int id)
        {
            if (id <= 0)
                return;
            _id = id;
            _activityDetailViewModel.Reset();
            _activityDetailViewModel.IsCloud = true;
            
            ShowTotalLayout(LoadState.Loading);
            PostNewGetActivityDownloadCommand(id);
        }

        /// <summary>
        /// Each call builds a new command and subscribes to it; the result arrives in
        /// GetActivityDownload_NotifyResult.
        /// </summary>
        private void PostNewGetActivityDownloadCommand(int id)
        {
            CommandOfGetActivityDownload cmd = new CommandOfGetActivityDownload
            {
                UriParam = id
            };
            cmd.NotifyResult += GetActivityDownload_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetActivityDownload_NotifyResult(Command cmd)
        {
            try
            {
                // On failure the retry state is shown only for a FirstLoad command, but the error
                // message is toasted in every failure case.
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    if (cmd.HandleType == HandleType.FirstLoad)
                    {
                        ShowTotalLayout(LoadState.Repeat);                        
                    }
                    Toaster.Toast(this, cmd.GetErrorMessage());
                    
                    return;
                }
                var model = (ActivityDownloadInfoModel)cmd.Model;
                _activityDetailViewModel.Guid = model.Guid;
                // The file URL is ActivityFileUrl with FileName appended directly, and the model
                // version is cast to int for the task.
                FcActivityDownloadTask task = new FcActivityDownloadTask(model.Guid, (int)model.Version,
                                                                         PublicBusiness.RootUrlListModel.ActivityFileUrl +
                                                                         model.FileName,
                                                                         App.CacheActivityManager(), DradarelDownloader.Instance());
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                task.Start();
            }
            catch (Exception e)
            {
                // Exceptions are only logged, so the layout stays as it was last set, usually
                // Loading.
                LogHelper.WriteException(e);
            }
        }
        
        private void IncreaseListBox_OnClickItem(ListBoxItem sender)
        {
            // The item content is cast to ActivityAnswerTotalInfos, and its Index becomes the
            // start position passed with the whole Items list and the activity Guid.
            ActivityAnswerTotalInfos info = (ActivityAnswerTotalInfos)sender.Content;
            if (info == null) return;
            int index = info.Index;
            
            ShowTeacherActivityQuestionAnswerTotalControl();
            _activityQuestionTotalControl.Config(_activityDetailViewModel.Items, index,
                                                 _activityDetailViewModel.Activity.Guid(), _activityDetailViewModel.IsCloud);
        }

        private void ShowTeacherActivityQuestionAnswerTotalControl()
        {
            // The control is created only once, so repeated clicks reuse the same instance and
            // only call Config again.
            if (_activityQuestionTotalControl == null)
            {
                _activityQuestionTotalControl = ViewManager.Instance().Add<TeacherActivityQuestionAnswerTotalControl>();
                _activityQuestionTotalControl.Complete += _activityQuestionTotalControl_Complete;
            }
        }

        private void HideTeacherActivityQuestionAnswerTotalControl()
        {
            // Removing it from ViewManager, unsubscribing and clearing the field lets the next
            // click create a fresh instance.
            if (_activityQuestionTotalControl != null)
            {
                ViewManager.Instance().Remove(_activityQuestionTotalControl);
                _activityQuestionTotalControl.Complete -= _activityQuestionTotalControl_Complete;
                _activityQuestionTotalControl = null;
            }
        }

        private void _activityQuestionTotalControl_Complete()
        {
            HideTeacherActivityQuestionAnswerTotalControl();
        }

        private void ShowDetailGrid(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowActivityInfoGrid(bool visible)
        {
            ActivityRecordInfoControl.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowActivityInfoLoadWaiting(bool visible, bool? loading = null)
        {
            
        }

        private void ShowTestTotalGrid(bool visible)
        {
            TestTotalGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// DetailGrid is hidden first and only ShowTestLayout shows it again. That is why callers
        /// run ShowTotalLayout before ShowTestLayout, and why the loading path, which calls only
        /// this method, keeps the detail area hidden.
        /// </summary>
        public void ShowTotalLayout(LoadState state)
        {
            ShowDetailGrid(false);
            switch (state)
            {
                case LoadState.Loading:
                    ShowActivityInfoGrid(false);
                    ShowActivityInfoLoadWaiting(true, true);
                    break;
                case LoadState.Repeat:
                    ShowActivityInfoGrid(false);
                    ShowActivityInfoLoadWaiting(true, false);
                    break;
                case LoadState.Complete:
                    ShowActivityInfoGrid(true);
                    ShowActivityInfoLoadWaiting(false);
                    break;
            }
            // Every state, including ones without a case, is passed on to ActivityInfoLoadWaiting.
            ActivityInfoLoadWaiting.State = state;
        }

        public void ShowTestLayout(LoadState state)
        {
            ShowDetailGrid(true);
            switch (state)
            {
                case LoadState.Loading:
                    ShowTestTotalGrid(false);
                    break;
                case LoadState.Repeat:
                    ShowTestTotalGrid(false);
                    break;
                case LoadState.Complete:
                    ShowTestTotalGrid(true);
                    break;
            }
            TestTotalLoadWaiting.State = state;
        }

        /// <summary>
        /// The retry reloads with the id from the last Config(int) call.
        /// </summary>
        private void OnTryLoadActivityInfo()
        {
            ShowTotalLayout(LoadState.Loading);
            PostNewGetActivityDownloadCommand(_id);
        }

        /// <summary>
        /// A test-total retry reloads the whole activity, because both layouts come from the same
        /// download.
        /// </summary>
        private void OnTryLoadTestTotal()
        {
            OnTryLoadActivityInfo();
        }

        /// <summary>
        /// The view model is reset before Complete is raised, so the next Config starts empty.
        /// </summary>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            _activityDetailViewModel.Reset();
            OnComplete();
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            // Raised with no arguments and only when there is a subscriber.
            if (Complete != null) Complete();
        }
    }
}
