/*
 * Shows a student's answers to a list of activity questions, one question at a time. Config fills
 * the list and selects an entry. Selecting an entry starts a DelayTimer, and its tick scrolls to
 * the entry and loads it. Loading has two steps. First a command fetches the question's download
 * info and starts a question download. When that download completes, subjective or investigation
 * questions post a second command that starts an answer-package download. The control sponsors
 * both downloads, so DownloadCompleted tells them apart by task type and moves ShowLayout step 0
 * (question) and step 1 (answer) through Loading, Failed and Success, working on the shared
 * _currentItem and _studentActivityQuestionAnswer.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.ViewModel;
using VeldaRel.Log;
using VeldaRel.Bridger;
using VeldaRel.Pages.Student.MyClass;
using VeldaRel.Pages.Teacher.Preparing.Test;
using VeldaRel.PictureLooker;
using VeldaRel.Common;
using VeldaRel.Pages.Teacher.Preparing.Test.Answer;
using Telerik.Windows.Controls;

namespace VeldaRel.Pages.ClassTest
{
    /// <summary>
    /// StudentActivityQuestionAnswerControl.xaml 的交互逻辑
    /// </summary>
    public partial class StudentActivityQuestionAnswerControl
        : IDownloadTaskSponsor
    {
        public StudentActivityQuestionAnswerControl()
        {
            InitializeComponent();
            QuestionListBox.SetPageSize(5);
            // The tick handler reads _currentItem, so whichever item is selected when the tick
            // fires is the one that gets loaded.
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            // The list is bound to this one collection, so Config's Clear and Add refresh it
            // without rebinding.
            QuestionListBox.ItemsSource = _activityQuestionTotalItems;
            // The same model object stays the DataContext for the control's lifetime; it is reset
            // and refilled rather than replaced, which keeps the bindings valid.
            DataContext = _studentActivityQuestionAnswer;
        }

        /// <summary>
        /// Returns 0 for every task, whatever the download manager takes that value to mean.
        /// </summary>
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
        }

        /// <summary>
        /// Receives completion for both kinds of download this control starts. On failure, a
        /// question task marks step 0 failed and any other task marks step 1 failed. On success,
        /// the task type again decides which branch runs.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                ShowLayout(task.TaskType() == DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion ? 0 : 1, LoadState.Failed);
                Toaster.Toast(this, String.Format("测验题下载失败。\r\n{0}", errorDescription));
                return;
            }

            if (task.TaskType() == DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion)
            {
                var qt = new DradarelQuestionDownloadTask(task.Ptr(), true);
                var qManager = qt.QuestionManager();
                // If the manager or the question is missing, the method returns without changing
                // the layout, so the step 0 loading indicator stays as it is.
                if (qManager == null)
                {
                    return;
                }
                var dradarelQuestion = qManager.Find(_studentActivityQuestionAnswer.Guid);
                if (dradarelQuestion == null)
                {
                    return;
                }
                _studentActivityQuestionAnswer.SetQuestionInfo(dradarelQuestion);
                // Activity data comes from the currently selected item, and the student is the
                // logged-in user's Id.
                _studentActivityQuestionAnswer.SetQuestionActivity(_currentItem.QuestionSubActivity, App.UserConfigInfos().Id);
                ShowLayout(0, LoadState.Success);
                // Step 1 is shown as loading first. Objective-style types then go straight to
                // Success because they need no answer package.
                ShowLayout(1, LoadState.Loading);
                if (_studentActivityQuestionAnswer.QuestionType == QuestionType.Subjective
                    || _studentActivityQuestionAnswer.QuestionType == QuestionType.Investigation)
                {
                    PostNewGetAnswerPackageInfoCommand(_studentActivityQuestionAnswer.AnswerPackageGuid);
                }
                else
                {
                    ShowLayout(1, LoadState.Success);
                }
                return;
            }

            // Any task that is not a question task is treated as an answer package. It is looked
            // up by the AnswerPackageGuid that SetQuestionInfo stored earlier.
            DradarelAnswerPackage pkg = App.AnswerPackageManager().Find(_studentActivityQuestionAnswer.AnswerPackageGuid);
            if (pkg == null)
                return;
            _studentActivityQuestionAnswer.SetAnswerPackage(pkg);
            ShowLayout(1, LoadState.Success);
        }

        /// <summary>
        /// Scrolls the list to the selected entry's Index and starts loading that entry. Returns
        /// true for every tick.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            QuestionListBox.ScrollToView(_currentItem.Index);
            LoadQuestionInfo(_currentItem);
            return true;
        }

        private readonly ObservableCollection<ActivityQuestionTotalItem>
            _activityQuestionTotalItems = new ObservableCollection<ActivityQuestionTotalItem>();
        private readonly StudentActivityQuestionAnswer
            _studentActivityQuestionAnswer = new StudentActivityQuestionAnswer();

        /// <summary>
        /// Null until the first selection. It is compared by reference so that re-selecting the
        /// same entry can be skipped.
        /// </summary>
        private ActivityQuestionTotalItem _currentItem;
        private readonly DelayTimer _delayTimer = new DelayTimer(200);

        /// <summary>
        /// Does nothing on a null or empty list, so the control keeps its current visibility. index
        /// must fall within items. For example, with 3 items an index of 3 makes the collection
        /// indexer throw.
        /// </summary>
        public void Config(System.Collections.Generic.IList<ActivityTestAnswerInfos> items, int index)
        {
            if (items == null || items.Count == 0)
            {
                return;
            }
            Visibility = Visibility.Visible;

            _activityQuestionTotalItems.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                // Index runs from 0 to n-1 to match list position, which ScrollToView and the
                // model's Index rely on.
                var item = new ActivityQuestionTotalItem()
                {
                    Index = i,
                    QuestionSubActivity = items[i].QuestionSubActivity
                };

                _activityQuestionTotalItems.Add(item);
            }

            SelectedQuestion(_activityQuestionTotalItems[index]);
        }

        private void OnSelectQuestion(object sender, RoutedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            var btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            // The cast assumes the button's Tag holds an ActivityQuestionTotalItem.
            SelectedQuestion((ActivityQuestionTotalItem)btn.Tag);
        }

        /// <summary>
        /// The load itself is deferred to the timer tick. This method only shows step 0 as loading,
        /// moves the Selected flag from the old item to the new one, and records the new item.
        /// </summary>
        private void SelectedQuestion(ActivityQuestionTotalItem item)
        {
            if (_currentItem != null && _currentItem == item)
            {
                return;
            }

            if (_currentItem != item)
            {
                _delayTimer.Start();
                ShowLayout(0, LoadState.Loading);
                item.Selected = true;
                if (_currentItem != null)
                    _currentItem.Selected = false;
                _currentItem = item;
            }
        }


        private void ShowAnswerGrid(bool visible)
        {
            AnswerInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A null loading argument leaves the waiting control's state untouched; the Success case
        /// uses this just to hide it. ShowLayout passes true for loading and false for the failed
        /// look.
        /// </summary>
        private void ShowQuestionInfoLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
                QuestionLoadingWaiting.SetLayoutState(loading.Value);
            QuestionLoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowAnswerLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
                AnswerLoadingWaiting.SetLayoutState(loading.Value);
            AnswerLoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Step 0 is the question area and any other value is the answer area. Step 0 hides the
        /// answer grid and step 1 shows it. For example, ShowLayout(1, Failed) makes the grid
        /// visible and puts the answer waiting control in its failed state.
        /// </summary>
        public void ShowLayout(int step, LoadState state)
        {
            if (step == 0)
            {
                ShowAnswerGrid(false);
                switch (state)
                {
                    case LoadState.Loading:
                        ShowQuestionInfoLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowQuestionInfoLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowQuestionInfoLoadWaiting(false);
                        break;
                }
            }
            else
            {
                ShowAnswerGrid(true);
                switch (state)
                {
                    case LoadState.Loading:
                        ShowAnswerLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowAnswerLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowAnswerLoadWaiting(false);
                        break;
                }
            }
        } 

        /// <summary>
        /// The Guid is stored on the model before the command is posted, because DownloadCompleted
        /// later finds the downloaded question by that Guid.
        /// </summary>
        private void LoadQuestionInfo(ActivityQuestionTotalItem item)
        {
            _studentActivityQuestionAnswer.Index = item.Index;
            string guid = item.QuestionSubActivity.QuestionGuid();
            _studentActivityQuestionAnswer.Guid = guid;
            ShowLayout(0, LoadState.Loading);
            PostNewGetActivityQuestionInfoCommand(guid);
        }

        /// <summary>
        /// The command is queued on the app-wide command manager, and its result arrives in
        /// GetActivityQuestionInfo_NotifyResult.
        /// </summary>
        private void PostNewGetActivityQuestionInfoCommand(string guid)
        {
            var cmd = new CommandOfGetActivityQuestionDownloadByGuid { UriParam = guid };
            cmd.NotifyResult += GetActivityQuestionInfo_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        /// <summary>
        /// On success, step 0 waiting is hidden before the download even starts. The task is then
        /// built from the command's model. Exceptions are only logged and leave the layout
        /// unchanged.
        /// </summary>
        private void GetActivityQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == CommandLoadResult.Failed)
                {
                    ShowLayout(0, LoadState.Failed);
                    Toaster.Toast(this, cmd.GetErrorMessage());
                    return;
                }
                ShowLayout(0, LoadState.Success);

                // The cast assumes this command's Model is a QuestionDetailModel.
                var mod = (QuestionDetailModel)cmd.Model;
                var manager = App.CacheDradarelCourseManager().QuestionLibrary();
                if (manager == null)
                {
                    ShowLayout(0, LoadState.Failed);
                    Toaster.Toast(this, "QuestionManager不能为空。");
                    return;
                }

                var newTask = App.DownloadTaskManager().CreateQuestionTask(manager);

                // The download URL is the root QuestionFileUrl joined directly with the model's
                // FileName. The stage, grade and subject names are looked up from their ids.
                newTask.SetInfo(mod.Guid, (int)mod.Version, PublicBusiness.RootUrlListModel.QuestionFileUrl + mod.FileName
                    , mod.Name, (int)mod.InfoVersion, mod.SchoolStageId, mod.GradeId, mod.SubjectId, PublicBusiness.GetStageName(mod.SchoolStageId),
                            PublicBusiness.GetGradeName(mod.GradeId), PublicBusiness.GetSubjectName(mod.SubjectId));

                // Setting this control as Sponsor routes progress and completion back to the
                // IDownloadTaskSponsor methods above.
                var request = new DownloadRequest { Sponsor = this, Task = newTask };
                App.DownloadTaskManager().StartTask(request);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void PostNewGetAnswerPackageInfoCommand(string guid)
        {
            var cmd = new CommandOfGetActivitySubjectiveAnswerDownload { UriParam = guid };
            cmd.NotifyResult += GetAnswerPackageInfo_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        /// <summary>
        /// Same pattern as the question handler, but for step 1. The file URL is the root
        /// SubjectiveFileUrl joined with AnswerFileName. Exceptions are only logged.
        /// </summary>
        private void GetAnswerPackageInfo_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == CommandLoadResult.Failed)
                {
                    ShowLayout(1, LoadState.Failed);
                    Toaster.Toast(this, cmd.GetErrorMessage());
                    return;
                }

                var mod = (ActivityAnswerDownInfoModel)cmd.Model;
                DradarelAnswerPackageDownloadTask task = App.DownloadTaskManager().CreateAnswerPackageTask(App.AnswerPackageManager());
                task.SetDownloadFile(mod.SubjectiveGuid, (int)mod.SubjectiveVersion, PublicBusiness.RootUrlListModel.SubjectiveFileUrl + mod.AnswerFileName);

                var request = new DownloadRequest { Sponsor = this, Task = task };
                App.DownloadTaskManager().StartTask(request);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Opens the viewer only when the sender is a PictureViewer whose source is a BitmapImage;
        /// any other sender or source is ignored.
        /// </summary>
        private void PictureViewer_OnPreview(object sender, RoutedEventArgs e)
        {
            var viewer = sender as PictureViewer;
            if (viewer == null)
            {
                return;
            }
            var source = viewer.ImageSource as BitmapImage;
            if (source == null)
            {
                return;
            }
            ShowPicture(source);
        }

        /// <summary>
        /// Same checks as PictureViewer_OnPreview, here for pictures inside the question content.
        /// </summary>
        private void QuestionContent_OnPreview(object sender, RoutedEventArgs e)
        {
            var viewer = sender as PictureViewer;
            if (viewer == null)
            {
                return;
            }
            var source = viewer.ImageSource as BitmapImage;
            if (source == null)
            {
                return;
            }
            ShowPicture(source);
        }

        private void QuestionCorrectAnswer_OnLookPicture(BitmapImage image)
        {
            ShowPicture(image);
        }

        /// <summary>
        /// Each call adds a new PictureWatcher on top of the grid. GoBack clears all of them at
        /// once.
        /// </summary>
        private void ShowPicture(BitmapImage image)
        {
            if (image == null)
                return;
            var watcher = new PictureWatcher();
            watcher.GoBack += watcher_GoBack;
            watcher.SetPicture(image);
            PictureWatcherGrid.Children.Add(watcher);
            PictureWatcherGrid.Visibility = Visibility.Visible;
        }

        private void watcher_GoBack()
        {
            PictureWatcherGrid.Children.Clear();
            PictureWatcherGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Empties the list and resets the model, then hides the control. The next Config call
        /// fills it again.
        /// </summary>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            _activityQuestionTotalItems.Clear();
            _studentActivityQuestionAnswer.Reset();
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Retry handler for the answer area. It shows step 1 as loading, then re-posts the
        /// answer-package command only for subjective or investigation questions; for other types
        /// no command is posted.
        /// </summary>
        private void AnswerLoadingWaiting_OnTryLoad()
        {
            ShowLayout(1, LoadState.Loading);
            if (_studentActivityQuestionAnswer.QuestionType == QuestionType.Subjective
                || _studentActivityQuestionAnswer.QuestionType == QuestionType.Investigation)
            {
                PostNewGetAnswerPackageInfoCommand(_studentActivityQuestionAnswer.AnswerPackageGuid);
            }
        }
    }
}
