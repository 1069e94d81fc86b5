/*
 * Shows a teacher the statistics for one question of a class test: a paged list of the test's
 * questions, the selected question's content, and its answers grouped with the students who gave
 * them. Config fills the list and selects a question. Selecting resets the detail view model and
 * starts the delay timer, whose tick requests the question's info. That result starts a download
 * of the question file with this control as sponsor. DownloadCompleted finds the question by Guid,
 * shows it, then requests the answer totals, which fill the detail items. Load state has two
 * steps: step 0 covers the question content and step 1 the answer statistics.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Waiting;
using VeldaRel.ScrollListBox.ViewModel;
using VeldaRel.Pages.Whiteboard;

namespace VeldaRel.Pages.Teacher.MyClass
{
    /// <summary>
    /// QuestionTotalControl.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionTotalControl : UserControl, IDownloadTaskSponsor
    {
        /// <summary>
        /// Guards QuestionTotalControl_OnLoaded so DataContexts and the timer handler are wired
        /// once, since WPF can raise Loaded more than once for the same control.
        /// </summary>
        private bool _loaded;
        private int _courseId;
        private int _classId;
        private ObservableCollection<AnswerTotalInfos> _totalInfosList;
        private PictureLooker.PictureWatcher _pictureWatcher;
        private readonly QuestionItemsViewModel _questionItemsViewModel = new QuestionItemsViewModel();
        private readonly QuestionTotalDetailViewModel _questionTotalDetailViewModel = new QuestionTotalDetailViewModel();
        /// <summary>
        /// The list item currently marked Selected. SelectedQuestion compares against it to ignore
        /// reselection and clears its flag when another item is picked; GoBack nulls it.
        /// </summary>
        private QuestionIdInfos _prevItem;
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// Id of the selected question, shared by the timer tick, both retry paths and the
        /// answer-total request.
        /// </summary>
        private int _questionId;
        /// <summary>
        /// Student whose name was clicked last in the answer list.
        /// </summary>
        private AnswerStudent _answerStudent;
        /// <summary>
        /// Created lazily by ShowWhiteboardAnnotationControl and dropped again by
        /// HideWhiteboardAnnotationControl.
        /// </summary>
        private WhiteboardAnnotationControl _whiteboardAnnotationControl;

        public QuestionTotalControl()
        {
            InitializeComponent();
        }

        private void QuestionTotalControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_loaded)
            {
                return;
            }
            _loaded = true;

            // The question list shows five items per page.
            QuestionListBox.SetPageSize(5);
            QuestionListBox.DataContext = _questionItemsViewModel;

            // Subscribed only here, behind the _loaded guard, so the tick handler is never
            // attached twice.
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            QuestionInfosGrid.DataContext = _questionTotalDetailViewModel;
            QuestionContent.DataContext = _questionTotalDetailViewModel;
            AnswerTotalGrid.DataContext = _questionTotalDetailViewModel;
        }

        /// <summary>
        /// Always returns 0 for every task.
        /// </summary>
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
        }

        /// <summary>
        /// Download sponsor callback for the task started in QuestionInfos_NotifyResult. On failure
        /// it only toasts the error, and the step 0 layout keeps its current state.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                ToastMessage("测验题下载失败。\r\n" + errorDescription);
                return;
            }
            // Wraps the finished task's pointer as a question task to reach the manager that holds
            // the downloaded question.
            DradarelQuestionDownloadTask questionTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
            DradarelQuestionManager manager = questionTask.QuestionManager();
            if (null == manager)
            {
                return;
            }
            // Looks up the Guid stored from the question-info result. If the manager or question
            // is missing, it returns without touching the layout.
            DradarelQuestion question = manager.Find(_questionTotalDetailViewModel.Guid);
            if (null == question)
            {
                return;
            }
            // Resets the content scroll so a newly shown question starts at its top.
            QuestionContent.ContentScrollViewer.ScrollToTop();
            _questionTotalDetailViewModel.SetQuestionInfo(question);
            ShowLoadStateLayout(0, LoadState.Success);
            // Answer statistics are requested only after the question content is shown, so step 1
            // always follows a successful step 0 here.
            LoadTestDetailsAnswerTotal();
        }

        /// <summary>
        /// Public entry point for step 1. It is also reused after an annotation reports changes.
        /// </summary>
        public void LoadTestDetailsAnswerTotal()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            PostNewTestDetailsAnswerTotalCommand(_classId, _courseId, _questionId);
        }

        private bool _delayTimer_TimerTick()
        {
            PostNewQuestionInfosCommand(_questionId);
            return true;
        }

        private void SetTitle(int index)
        {
            // Converts the zero-based index to a one-based title, e.g. index 0 gives "第1题".
            TitleTextBlock.Text = "第" + (index + 1) + "题";
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        /// <summary>
        /// Resets selection and list data and collapses the control, which stays alive for the next
        /// Config call.
        /// </summary>
        private void GoBack()
        {
            ((App)App.Current).DoResetScrollViewerPos();
            _prevItem = null;
            _questionItemsViewModel.Reset();
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// index is zero-based into totalInfosList. With 3 entries, index 3 returns right after
        /// clearing the list, leaving step 0 in the loading state. Index 2 builds three items and
        /// selects the third.
        /// </summary>
        public void Config(int classId, int courseId, ObservableCollection<AnswerTotalInfos> totalInfosList, int index)
        {
            ((App)App.Current).DoResetScrollViewerPos();
            _courseId = courseId;
            _classId = classId;
            _totalInfosList = totalInfosList;
            ShowLoadStateLayout(0, LoadState.Loading);
            // Hides the statistics area until the question content has loaded.
            ShowTestTotalGrid(false);
            _questionItemsViewModel.Reset();
            if (totalInfosList.Count == 0 || totalInfosList.Count <= index)
            {
                return;
            }
            for (int i = 0; i < totalInfosList.Count; i++)
            {
                AnswerTotalInfos infos = totalInfosList[i];
                // Index stores the list position so SetTitle and ScrollToView can use it later.
                _questionItemsViewModel.Items.Add(new QuestionTotalListItemViewModel()
                {
                    Id = infos.Id,
                    Index = i,
                    CorrentRatio = infos.CorrentRatio,
                    AnswerRatio = infos.AnswerRatio
                });
            }
            SelectedQuestion(_questionItemsViewModel.Items[index]);
        }

        /// <summary>
        /// Each call builds a new command with its own NotifyResult subscription, and the result
        /// arrives asynchronously through QuestionInfos_NotifyResult.
        /// </summary>
        private void PostNewQuestionInfosCommand(int questionId)
        {
            var cmd = new CommandOfTestDetailsQuestionInfosOfMyClassInTeacher()
            {
                UriParam = questionId
            };
            cmd.NotifyResult += QuestionInfos_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        /// <summary>
        /// On success it records the question's Guid for DownloadCompleted. It then creates a
        /// download task from the cached course's question library and starts it with this control
        /// as sponsor. Exceptions are logged and swallowed, leaving the layout as it was.
        /// </summary>
        private void QuestionInfos_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == Command.EResult.Failed)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }
                var model = (QuestionDetailModel)cmd.Model;
                _questionTotalDetailViewModel.Guid = model.Guid;
                // A null library fails step 0 with a toast, so the download is never started.
                DradarelQuestionManager manager = App.CacheDradarelCourseManager().QuestionLibrary();
                if (null == manager)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }
                DradarelQuestionDownloadTask task = App.DownloadTaskManager().CreateQuestionTask(manager);
                // The file URL joins the root QuestionFileUrl with the model's file name. Stage,
                // grade and subject names are looked up from their ids.
                task.SetInfo(
                   model.Guid,
                   (int)model.Version,
                   PublicBusiness.RootUrlListModel.QuestionFileUrl + model.FileName,
                   model.Name,
                   (int)model.InfoVersion,
                   model.SchoolStageId,
                   model.GradeId,
                   model.SubjectId,
                   PublicBusiness.GetStageName(model.SchoolStageId),
                   PublicBusiness.GetGradeName(model.GradeId),
                   PublicBusiness.GetSubjectName(model.SubjectId));
                DownloadRequest downloadRequest = new DownloadRequest
                {
                    Sponsor = this,
                    Task = task,
                };
                App.DownloadTaskManager().StartTask(downloadRequest);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Bundles class, course and question ids into one parameter object. The result is handled
        /// by AnswerTotal_NotifyResult.
        /// </summary>
        private void PostNewTestDetailsAnswerTotalCommand(int classId, int courseId, int questionId)
        {
            var cmd = new CommandOfTestDetailsAnswerTotalOfMyClassInTeacher()
            {
                UriParam = new ClassCourseQuestionStatDetailParam() { 
                    ClassId = classId,
                    CourseId = courseId,
                    QuestionId = questionId
                }
            };
            cmd.NotifyResult += AnswerTotal_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        /// <summary>
        /// A failed command shows step 1 as failed with the error toasted. On any other result,
        /// step 1 is shown as loaded before the data is checked.
        /// </summary>
        private void AnswerTotal_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == Command.EResult.Failed)
                {
                    ShowLoadStateLayout(1, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }
                ShowLoadStateLayout(1, LoadState.Success);
                var models = (IList<ClassCourseQuestionStatDetailModel>)cmd.Model;
                // On a null or empty result it only toasts, so Items keeps whatever it held
                // before.
                if (models == null || models.Count == 0)
                {
                    ToastMessage("暂无答题统计信息.");
                    return;
                }
                // Items is cleared right before adding so a reload replaces the old rows rather
                // than appending to them.
                _questionTotalDetailViewModel.Items.Clear();
                _questionTotalDetailViewModel.Add(models);

                // Brings the first answer row into view after a reload.
                if (AnswerListBox.Items.Count > 0)
                {
                    AnswerListBox.ScrollIntoView(AnswerListBox.Items[0]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void OnLookPicture(System.Windows.Media.Imaging.BitmapImage image)
        {
            ShowPictureWatcher();
            _pictureWatcher.SetPicture(image);
        }

        /// <summary>
        /// Creates the watcher once and adds it to the application's view container. Later previews
        /// reuse it until HidePictureWatcher removes it.
        /// </summary>
        private void ShowPictureWatcher()
        {
            if (null == _pictureWatcher)
            {
                _pictureWatcher = new PictureLooker.PictureWatcher();
                _pictureWatcher.GoBack += PictureWatcher_OnGoBack;
                App.ViewContainer().Add(_pictureWatcher);
            }
        }

        /// <summary>
        /// Unsubscribes and drops the reference so the next preview builds a fresh watcher.
        /// </summary>
        private void HidePictureWatcher()
        {
            if (null != _pictureWatcher)
            {
                App.ViewContainer().Remove(_pictureWatcher);
                _pictureWatcher.GoBack -= PictureWatcher_OnGoBack;
                _pictureWatcher = null;
            }
        }

        private void PictureWatcher_OnGoBack()
        {
            HidePictureWatcher();
        }

        /// <summary>
        /// Only viewers whose source is a BitmapImage open the watcher; other sources are ignored.
        /// </summary>
        private void PictureViewer_OnPreview(object sender, RoutedEventArgs e)
        {
            PictureLooker.PictureViewer viewer = sender as PictureLooker.PictureViewer;
            if (null == viewer) return;
            System.Windows.Media.Imaging.BitmapImage image = viewer.ImageSource as System.Windows.Media.Imaging.BitmapImage; 
            if (null == image) return;
            OnLookPicture(image);
        }

        /// <summary>
        /// The clicked button's Tag carries the list item to select.
        /// </summary>
        private void SelectedQuestion(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (null == button) return;
            var tag = button.Tag as QuestionTotalListItemViewModel;
            if (null == tag) return;
            SelectedQuestion(tag);
        }

        /// <summary>
        /// Null or repeated selections do nothing. Otherwise the detail load starts first, then the
        /// Selected flags move from the previous item to this one.
        /// </summary>
        public void SelectedQuestion(QuestionTotalListItemViewModel item)
        {
            if (null == item) return;
            if (_prevItem == item)
            {
                return;
            }
            OnSelectItemChanged(item);
            item.Selected = true;
            if (null != _prevItem)
            {
                _prevItem.Selected = false;
            }
            _prevItem = item;
        }

        /// <summary>
        /// Clears the previous question's details and copies the ratios known from the list item.
        /// It updates the title and list scroll, marks step 0 loading, and starts the delay timer.
        /// The question request is posted later from _delayTimer_TimerTick rather than here.
        /// </summary>
        private void OnSelectItemChanged(QuestionTotalListItemViewModel info)
        {
            _questionTotalDetailViewModel.Reset();
            _questionTotalDetailViewModel.Id = info.Id;
            _questionTotalDetailViewModel.CorrentRatio = info.CorrentRatio;
            _questionTotalDetailViewModel.AnswerRatio = info.AnswerRatio;
            SetTitle(info.Index);
            QuestionListBox.ScrollToView(info.Index);
            _questionId = info.Id;
            ShowLoadStateLayout(0, LoadState.Loading);
            _delayTimer.Start();
        }

        private void ShowQuestionInfosGrid(bool visible)
        {
            QuestionInfosGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowQuestionListLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading.HasValue)
            {
                QuestionListLoadWaiting.SetLayoutState(loading.Value);
            }
            QuestionListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowTestTotalGrid(bool visible)
        {
            TestTotalGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowAnswerTotalGrid(bool visible)
        {
            AnswerTotalGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowTestTotalLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading.HasValue)
            {
                TestTotalLoadWaiting.SetLayoutState(loading.Value);
            }
            TestTotalLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Step 0 controls the question content, and any other step value controls the answer
        /// statistics. Step 0 Loading also hides the statistics grid and Success shows it, while
        /// Failed leaves it as it is. Every non-zero step first shows the statistics grid.
        /// </summary>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            if (0 == step)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowTestTotalGrid(false);
                        ShowQuestionInfosGrid(false);
                        ShowQuestionListLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowQuestionInfosGrid(false);
                        ShowQuestionListLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowTestTotalGrid(true);
                        ShowQuestionInfosGrid(true);
                        ShowQuestionListLoadWaiting(false);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                ShowTestTotalGrid(true);
                switch (state)
                {
                    case LoadState.Loading:
                        ShowAnswerTotalGrid(false);
                        ShowTestTotalLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowAnswerTotalGrid(false);
                        ShowTestTotalLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowAnswerTotalGrid(true);
                        ShowTestTotalLoadWaiting(false);
                        break;
                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// Puts step 0 back to loading and posts the question-info request again for the current
        /// question.
        /// </summary>
        private void OnTryLoadQuestionList()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            PostNewQuestionInfosCommand(_questionId);
        }

        /// <summary>
        /// Puts step 1 back to loading and reposts the answer-total request with the stored ids.
        /// </summary>
        private void OnTryLoadTestTotal()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            PostNewTestDetailsAnswerTotalCommand(_classId, _courseId, _questionId);
        }

        private void ToastMessage(string message)
        {
            VeldaRel.Common.Toaster.Toast(message, null, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        /// <summary>
        /// Only investigation and subjective questions open the annotation view. The handler finds
        /// the answer group holding the clicked student and passes every student of that group with
        /// the clicked one's position. For example, a student third in a group whose Answer is 1
        /// yields that group's list and position 2.
        /// </summary>
        private void OnClickStudentName(object sender, RoutedEventArgs e)
        {
            if (_questionTotalDetailViewModel.QuestionType != QuestionType.Investigation && _questionTotalDetailViewModel.QuestionType != QuestionType.Subjective)
            {
                ToastMessage("试题不属于主观题或者调查题！");
                return;
            }
            var item = ((Button)sender).Tag as AnswerStudent;
            if (null == item) return;
            _answerStudent = item;
            if (_answerStudent != null)
            {
                string imgUrl = _answerStudent.AnswerPic;
                // A student without an answer picture opens nothing.
                if (string.IsNullOrWhiteSpace(imgUrl))
                {
                    return;
                }
                IList<AnswerStudent> list = new List<AnswerStudent>();
                int position = -1;
                int answer = -1;
                foreach (var it in _questionTotalDetailViewModel.Items)
                {
                    for (int i = 0; i < it.StudentItems.Count; i++)
                    {
                        if (_answerStudent.Id == it.StudentItems[i].Id)
                        {
                            foreach (var it2 in it.StudentItems)
                            {
                                // Copies each group member into a new AnswerStudent, so the
                                // annotation control gets its own objects.
                                list.Add(new AnswerStudent() { AnswerPic = it2.AnswerPic, Id = it2.Id, IsAnswer = it2.IsAnswer, Name = it2.Name });
                            }
                            position = i;
                            answer = it.Answer;
                            break;
                        }
                    }
                    // Stops searching further groups once the student has been found.
                    if (position != -1) break;
                }
                // Groups whose Answer is -2 or lower are not opened.
                if (answer <= -2)
                {
                    return;
                }
                // A student not found in any group opens nothing.
                if (position == -1)
                {
                    return;
                }
                // ToList turns the IList into the List that OnWatchStudentAnswer takes.
                OnWatchStudentAnswer(list.ToList(), position, _classId, _courseId, _questionId, _questionTotalDetailViewModel.QuestionType);
            }
        }

        /// <summary>
        /// Virtual so a derived control can handle opening a student's answer differently.
        /// </summary>
        protected virtual void OnWatchStudentAnswer(List<AnswerStudent> list, int index, int classId, int courseId, int questionId, QuestionType type)
        {
            ShowWhiteboardAnnotationControl();
            _whiteboardAnnotationControl.Config(list, index, classId, courseId, questionId, type);
        }

        /// <summary>
        /// Creates the annotation control once, subscribes to its completion and adds it to the
        /// application's view container.
        /// </summary>
        private void ShowWhiteboardAnnotationControl()
        {
            if (null == _whiteboardAnnotationControl)
            {
                _whiteboardAnnotationControl = new WhiteboardAnnotationControl();
                _whiteboardAnnotationControl.CompleteAnnotation += AnnotationControl_OnCompleteAnnotation;
                App.ViewContainer().Add(_whiteboardAnnotationControl);
            }
        }

        /// <summary>
        /// Removes and unsubscribes the control so the next student click builds a new one.
        /// </summary>
        private void HideWhiteboardAnnotationControl()
        {
            if (null != _whiteboardAnnotationControl)
            {
                App.ViewContainer().Remove(_whiteboardAnnotationControl);
                _whiteboardAnnotationControl.CompleteAnnotation -= AnnotationControl_OnCompleteAnnotation;
                _whiteboardAnnotationControl = null;
            }
        }

        /// <summary>
        /// Reloads the answer statistics only when the annotation reports changes. The overlay is
        /// closed in both cases.
        /// </summary>
        private void AnnotationControl_OnCompleteAnnotation(bool changed)
        {
            if (changed)
            {
                LoadTestDetailsAnswerTotal();
            }
            HideWhiteboardAnnotationControl();
        }
    }
}
