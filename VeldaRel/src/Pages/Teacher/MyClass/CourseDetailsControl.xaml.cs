/*
 * Shows a teacher's view of one course inside a class: the course header, a rating viewer, and a
 * statistics area with six switchable panels. Config must be called first. It stores the ids,
 * resets the shared view model and starts a chain of server commands: add watch log, then course
 * details, then comment info, then either the test totals or the answer totals. Each command runs
 * through BusinessCommandManager, and its NotifyResult handler fills _detailsViewModel and starts
 * the next step. ShowTotalPart and ShowLoadStateLayout use the same numbers 1–6 to pick the
 * visible panel and its loading, failed or success layout. The rating viewer and the per-question
 * viewer are created on first use and dropped when they raise Complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.IncrementalViewer;
using VeldaRel.ImageLoad;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.RecordPlay;

namespace VeldaRel.Pages.Teacher.MyClass
{
    public partial class CourseDetailsControl : UserControl
    {
        /// <summary>
        /// Set only by Config. Every request and retry method reads this field and _courseId, so
        /// Config must run before any of them.
        /// </summary>
        private int _classId;
        private int _courseId;
        /// <summary>
        /// Copied into _detailsViewModel.ClassType by Config. GetCourseCommentInfo_NotifyResult
        /// reads that copy to decide whether statistics are shown at all.
        /// </summary>
        private ClassTypeCode _classType;
        /// <summary>
        /// The content type passed to Config, not the one the server returns.
        /// GetCourseCommentInfo_NotifyResult uses it to choose the answer-total part (6) for
        /// homework and the test-total part (1) otherwise.
        /// </summary>
        private DradarelCourseContentType _courseContentType;
        /// <summary>
        /// Chooses between the objective and subjective answer statistics in
        /// PostNewAnswerTotalCommand. Config sets it to true for homework, and so does
        /// OnSelectAnswerTotal. The objective and subjective selection handlers call their commands
        /// directly and leave it unchanged.
        /// </summary>
        private bool _isObjective = false;
        /// <summary>
        /// Null until ShowMarkRatingViewer creates it. It is set back to null by
        /// HideMarkRatingViewer, so at most one rating viewer exists at a time.
        /// </summary>
        private MakeRatingAndCommentViewer _markRatingViewer;
        /// <summary>
        /// Null until ShowQuestionTestTotalControl creates it. HideQuestionTestTotalControl clears
        /// it again, so each close discards the instance.
        /// </summary>
        private QuestionTestTotalControl _questionTestTotalControl;
        /// <summary>
        /// The single view model shared by every result handler. It is readonly, so the DataContext
        /// set in the constructor always points to the same object, and Reset or the Reset* methods
        /// clear it between loads instead of replacing it.
        /// </summary>
        private readonly CourseDetailInTeacherViewModel _detailsViewModel = new CourseDetailInTeacherViewModel();

        public CourseDetailsControl()
        {
            InitializeComponent();
            // Only DetailGrid gets this DataContext. Bindings outside it do not see the view model
            // unless their XAML sets a source.
            DetailGrid.DataContext = _detailsViewModel;
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void GoBack()
        {
            // The view model is cleared before listeners hear Complete, so the control is left
            // empty while hidden until the next Config fills it again.
            _detailsViewModel.Reset();
            OnComplete();
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            // A null check is needed because Complete has no subscribers until the host attaches
            // one.
            if (Complete != null)
                Complete();
        }

        public event PlayCourseEventHandle PlayCourse;

        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            // The delegate is copied to a local first, so a handler that unsubscribes between the
            // null check and the call cannot make the call fail.
            PlayCourseEventHandle handle = PlayCourse;
            if (handle != null)
                handle(info);
        }

        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // ContentType and Name come from the view model, so they hold whatever
            // CourseDetails_NotifyResult last wrote. The ids come from the fields set in Config.
            // Course is null and Guid is empty.
            var info = new CoursePlayInfo
                       {
                           PlayType = PlayType.Resource,
                           ContentType = _detailsViewModel.CourseContentType,
                           Name = _detailsViewModel.Name,
                           Course = null,
                           ClassId = _classId,
                           CourseId = _courseId,
                           Guid = string.Empty,
                           IsNewCourse = false,
                           IsRelatedCourse = false,
                           NeedWatchLog = true
                       };
            // Overload resolution picks the CoursePlayInfo overload, which raises PlayCourse. It
            // does not recurse into this click handler.
            OnPlayCourse(info);
        }

        /// <summary>
        /// Switches the statistics tabs for the content type and then starts the load chain. Only
        /// Homework, Dradarel and Video change the tab buttons; any other type keeps the buttons
        /// exactly as the previous Config left them.
        /// </summary>
        public void Config(int classId, int courseId, ClassTypeCode classType, DradarelCourseContentType type)
        {
            ((App)Application.Current).DoResetScrollViewerPos();
            // Saved for GetCourseCommentInfo_NotifyResult, which runs later, after the first three
            // commands complete.
            _courseContentType = type;
            // Homework has no watch statistics, so both watch buttons are hidden. The answer-total
            // button becomes the first tab, and panel 6 is selected.
            if (type == DradarelCourseContentType.Homework)
            {
                WatchTotalRadioButton.Visibility = Visibility.Collapsed;
                WatchCountRadioButton.Visibility = Visibility.Collapsed;

                // FindResource throws if the key is missing from the main window's resources. The
                // "as" cast yields null if the resource is not a Style.
                TestRadioButton.Style = Application.Current.MainWindow.FindResource("MidRadionButtonStyle") as Style;
                AnswerTotalRadioButton.Visibility = Visibility.Visible;
                AnswerTotalRadioButton.IsChecked = true;
                ShowTotalPart(6);
                AnswerTimeRadioButton.Content = "提交时间";
                // Makes the first answer-total load for homework use the objective statistics,
                // matching the checked objective button.
                _isObjective = true;
                ObjectiveButton.IsChecked = true;
            }
            else if (type == DradarelCourseContentType.Dradarel || type == DradarelCourseContentType.Video)
            {
                // Dradarel and Video courses show the watch tabs again and hide the answer-total
                // tab. This undoes the homework layout if the control is reused.
                WatchTotalRadioButton.Visibility = Visibility.Visible;
                WatchCountRadioButton.Visibility = Visibility.Visible;

                // Restores the left-edge style, because the test button is again the first visible
                // tab once the watch tabs are shown.
                TestRadioButton.Style = Application.Current.MainWindow.FindResource("LeftRadionButtonStyle") as Style;
                AnswerTotalRadioButton.Visibility = Visibility.Collapsed;
                TestRadioButton.IsChecked = true;
                AnswerTimeRadioButton.Content = "答题时间";
                // Selects the test panel (part 1). GetCourseCommentInfo_NotifyResult selects the
                // same part again once the chain reaches it.
                ShowTotalPart(1);
            }

            // The ids are stored before the load chain starts, because every handler in the chain
            // reads these fields rather than its own parameters.
            _classId = classId;
            _courseId = courseId;
            _classType = classType;
            // Step 0 is the course info area. It shows the loading indicator, and the statistics
            // grid stays hidden until the comment info arrives.
            ShowLoadStateLayout(0, LoadState.Loading);
            ShowTotalGrid(false);
            _detailsViewModel.Reset();
            _detailsViewModel.ClassType = _classType;
            // The first link of the chain. Course details are requested only from this command's
            // handler, never directly from here.
            PostAddTeacherWatchLogCommand(_courseId);
        }

        #region PostAdd_Teacher_WatchLog
        /// <summary>
        /// Records that the current account (App.UserConfigInfos().Id) viewed the course.
        /// </summary>
        private void PostAddTeacherWatchLogCommand(int courseId)
        {
            var cmd = new CommandOfAddCourseAccountWatch
                      {
                          UriParam = new CourseWatchLogParam
                                     {
                                         CourseId = courseId,
                                         AccountId = App.UserConfigInfos().Id
                                     }
                      };
            cmd.NotifyResult += AddWatchLog_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// The result is ignored apart from the empty branch, so the details request is sent
        /// whether the watch log succeeded or failed.
        /// </summary>
        private void AddWatchLog_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                /*  说明：第一次才做添加学生查看课程记录操作，不用弹信息  */
            }
            // Reads _classId and _courseId when the callback runs. If Config was called again in
            // the meantime, the details for the newer course are requested.
            PostNewCourseDetailsCommand(_classId, _courseId);
        }
        #endregion PostAdd_Teacher_WatchLog

        #region PostNew_Course_Details

        /// <summary>
        /// Asks for the course header data for this class and course. Its handler continues the
        /// chain with the comment info request.
        /// </summary>
        private void PostNewCourseDetailsCommand(int classId, int courseId)
        {
            var cmd = new CommandOfCourseDetailsOfMyClassInTeacher
                      {
                          UriParam = new ClassCourseDetailsParams
                                     {
                                         ClassId = classId,
                                         CourseId = courseId
                                     }
                      };
            cmd.NotifyResult += CourseDetails_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Fills the header fields and then requests the comment info. Step 0 is only marked
        /// Success later, in GetCourseCommentInfo_NotifyResult, so the loading indicator stays up
        /// until both responses have arrived.
        /// </summary>
        private void CourseDetails_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    // On failure the chain stops here. Step 0 shows its failed layout, which
                    // OnTryLoadCourseInfo can retry.
                    ShowLoadStateLayout(0, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }
                // If the model is not this type, the cast throws and the catch below logs it. The
                // layout then stays in its loading state with no toast.
                var model = (ClassCourseDetailOfTeacherModel)cmd.Model;
                _detailsViewModel.Duration = model.Duration;
                _detailsViewModel.Name = model.Name;
                _detailsViewModel.SubjectName = model.SubjectName;

                _detailsViewModel.QuestionsCount = model.QuestionCount;
                // This is the server's content type. OnPlayCourse uses it, while Config's
                // _courseContentType drives the statistics tabs.
                _detailsViewModel.CourseContentType = model.Type;
                
                // Builds watched/total. For example, WatchCount 12 and HeadCount 30 give "12/30".
                _detailsViewModel.WatchedCountText = Convert.ToString(model.WatchCount) + "/" + model.HeadCount;
                // Dradarel and Video courses are answered, while other types such as homework are
                // submitted, so the prefix differs.
                if (model.Type == DradarelCourseContentType.Dradarel || model.Type == DradarelCourseContentType.Video)
                {
                    // The format gives prefix, answer count and head count. For example,
                    // AnswerCount 8 and HeadCount 30 put "8/30" after the prefix.
                    _detailsViewModel.AnswerCountText = string.Format("已答题：{0}/{1}", model.AnswerCount, model.HeadCount);
                }
                else
                {
                    _detailsViewModel.AnswerCountText = string.Format("已提交：{0}/{1}", model.AnswerCount, model.HeadCount);
                }
                _detailsViewModel.VideoUrl = model.VideoUrl;
                // A 24-hour timestamp. For example, 3:05:09 PM on the 7th of March 2021 becomes
                // "2021-03-07 15:05:09".
                _detailsViewModel.CreateTime = model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
                _detailsViewModel.TeacherName = model.TeacherName;
                _detailsViewModel.PublishTeacherName = model.PublishName;
                _detailsViewModel.Tag = model.Tag;
                // The image task is built from the content type and picture URL, then handed to
                // ImageLoader. The view model keeps the same task object that is loaded.
                _detailsViewModel.ImageTask = ImageTask.CreateImageTask(model.Type, model.PicUrl);
                ImageLoader.LoadImage(_detailsViewModel.ImageTask);
                // The next link of the chain. Note the argument order: course id first, then class
                // id.
                PostNewGetCourseCommentInfoCommand(_courseId, _classId);
            }
            catch (Exception e)
            {
                // Any exception, including a bad cast or a null model, is logged only. The chain
                // stops and no further request is made.
                LogHelper.WriteException(e);
            }
        }

        #endregion PostNew_Course_Details

        #region PostNew_Get_CourseCommentInfo

        /// <summary>
        /// Asks for the rating and comment summary of this course for the current account.
        /// </summary>
        private void PostNewGetCourseCommentInfoCommand(int courseId, int classId)
        {
            var cmd = new CommandOfGetCourseCommentInfo
                      {
                          DeliveryParam = new CourseCommentInfoParams
                                          {
                                              AccountId = App.UserConfigInfos().Id,
                                              CourseId = courseId,
                                              ClassId = classId,
                                              TypeCode = 1
                                          }
                      };
            cmd.NotifyResult += GetCourseCommentInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Ends the header load and decides which statistics to fetch, based on the class type and
        /// the content type given to Config.
        /// </summary>
        private void GetCourseCommentInfo_NotifyResult(Command cmd)
        {
            // The toast comes before the failed layout here, the reverse of
            // CourseDetails_NotifyResult. Both leave step 0 in its failed state.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(0, LoadState.Failed);
                return;
            }
            // The course info panel appears only at this point. It relies on the header fields
            // already set by CourseDetails_NotifyResult.
            ShowLoadStateLayout(0, LoadState.Success);
            var model = (CourseCommentInfoModel)cmd.Model;
            // Any nonzero IsOpen counts as open. For example, 1 or 2 give true, and 0 gives false.
            _detailsViewModel.IsOpenComment = (model.IsOpen != 0);
            _detailsViewModel.AvgScore = Convert.ToDouble(model.Average);
            // Shows the statistics area before the class-type check. For class types without
            // statistics it is hidden again just below.
            ShowTotalGrid(true);
            // Only Normal, Trial and Shiyong classes load statistics. Any other class type gets no
            // statistics request.
            if (_detailsViewModel.ClassType == ClassTypeCode.Normal || _detailsViewModel.ClassType == ClassTypeCode.Trial || _detailsViewModel.ClassType == ClassTypeCode.Shiyong)
            {
                if (_courseContentType == DradarelCourseContentType.Homework)
                {
                    // Homework loads the answer totals, objective or subjective by _isObjective.
                    // Other content types load the test totals.
                    ShowTotalPart(6);
                    PostNewAnswerTotalCommand(_classId, _courseId, _isObjective);
                }
                else
                {
                    ShowTotalPart(1);
                    PostNewTestTotalCommand(_classId, _courseId);
                }
            }
            else
            {
                // For other class types, step 1 is marked Success so no loading indicator is left,
                // and the statistics grid is collapsed.
                ShowLoadStateLayout(1, LoadState.Success);
                ShowTotalGrid(false);
            }
        }

        #endregion PostNew_Get_CourseCommentInfo

        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }

        /// <summary>
        /// Opens the per-question view at the clicked item. Each element of TestItems is copied
        /// into a new QuestionTestTotalInfos. A ListBoxItem without content
        /// does nothing.
        /// </summary>
        private void IncreaseListBox_OnClickItem(ListBoxItem sender)
        {
            // A null Content passes the cast and returns below. Content of another type makes the
            // cast throw, since there is no try block here.
            var model = (TestTotalInfos)sender.Content;
            if (model == null) return;
            // The clicked item's own Index is passed, not its position in the list, so the viewer
            // opens at that question.
            var index = model.Index;
            var totalInfos = _detailsViewModel.TestItems
                                              .Select(t => new QuestionTestTotalInfos
                                                           {
                                                               Id = t.Id,
                                                               Index = t.Index,
                                                               QuestionType = t.QuestionType,
                                                               BigQuestionNo = t.BigQuestionNo,
                                                               SmallQuestionNo = t.SmallQuestionNo,
                                                               AnswerRatio = t.AnswerRatio,
                                                               CorrentRatio = t.CorrentRatio
                                                           })
                                              .ToList();
            // Every test item is passed along with the starting index, so the question viewer can
            // move between all of them.
            OnWatchQuestion(_classId, _courseId, totalInfos, index);
        }

        /// <summary>
        /// Show must come before Config, because ShowQuestionTestTotalControl creates
        /// _questionTestTotalControl on first use.
        /// </summary>
        protected virtual void OnWatchQuestion(int classId, int courseId, IList<QuestionTestTotalInfos> totalInfos, int index)
        {
            ShowQuestionTestTotalControl();
            _questionTestTotalControl.Config(classId, courseId, totalInfos, index);
        }

        /// <summary>
        /// Retries from the details request and skips the watch log. A success then runs the rest
        /// of the chain again: comment info, then statistics.
        /// </summary>
        private void OnTryLoadCourseInfo()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            PostNewCourseDetailsCommand(_classId, _courseId);
        }

        private void ShowCourseInfoPanel(bool visible)
        {
            CourseInfoPanel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Passing true puts the waiting control into its loading mode and false into its failed
        /// mode. Null leaves its mode unchanged and only sets visibility.
        /// </summary>
        private void ShowCourseInfoLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                CourseInfoLoadWaiting.SetLayoutState((bool)loading);
            }
            CourseInfoLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// TotalGrid is the container for all six statistics panels; the individual panels are
        /// switched by ShowTotalPart.
        /// </summary>
        private void ShowTotalGrid(bool visible)
        {
            TotalGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        
        /// <summary>
        /// Retries the test totals only. A success also re-requests the full question list.
        /// </summary>
        private void OnTryLoadTestTotal()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            PostNewTestTotalCommand(_classId, _courseId);
        }

        /// <summary>
        /// This inner grid holds the test content. ShowLoadStateLayout step 1 switches it with the
        /// waiting control.
        /// </summary>
        private void ShowTestTotalInfoGrid(bool visible)
        {
            TestTotalInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowTestTotalLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                TestTotalLoadWaiting.SetLayoutState((bool)loading);
            }
            TestTotalLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Tab handler: shows panel 1, sets its loading layout and re-requests the test totals.
        /// </summary>
        private void OnSelectTestTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(1);
            ShowLoadStateLayout(1, LoadState.Loading);
            PostNewTestTotalCommand(_classId, _courseId);
        }

        #region PostNew_Test_Total
        /// <summary>
        /// The first of two requests for the test panel. Its handler requests the question list
        /// with the same ids.
        /// </summary>
        private void PostNewTestTotalCommand(int classId, int courseId)
        {
            var cmd = new CommandOfCourseDetailsTestTotalOfMyClassInTeacher
                      {
                          UriParam = new ClassCourseDetailsParams
                                     {
                                         ClassId = classId,
                                         CourseId = courseId
                                     }
                      };
            cmd.NotifyResult += TestTotal_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Stores the overall rates and then chains the question list request. Step 1 stays in
        /// loading until the list arrives.
        /// </summary>
        private void TestTotal_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(1, LoadState.Failed);
                    // A toast is shown only if the test panel is still the visible one, so a
                    // failure for a panel the user has switched away from stays silent.
                    if (TestTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }

                var model = (QuestionTotalRateModel)cmd.Model;
                // Clears the old test items here rather than in the list handler, so the list
                // handler only appends to an already empty list.
                _detailsViewModel.ResetTestInfo();
                // Percentages become fractions. For example, TotalResponseRate 85 gives 0.85, and
                // TotalAccurateRate 60 gives 0.6.
                _detailsViewModel.TotalAnswerRatio = model.TotalResponseRate / 100.0f;
                _detailsViewModel.TotalCorrentRatio = model.TotalAccurateRate / 100.0f;
                // The ids are read back from this command's own parameters, so the question list
                // always matches the course these totals were for, even if the fields changed
                // since.
                var pra = (ClassCourseDetailsParams)cmd.UriParam;
                PostNewTestQuestionListCommand(pra.ClassId, pra.CourseId);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        #endregion PostNew_Test_Total

        #region PostNew_Test_Question_List
        /// <summary>
        /// Requests page 1 with page size int.MaxValue, so all questions arrive in one response.
        /// </summary>
        private void PostNewTestQuestionListCommand(int classId, int courseId)
        {
            var cmd = new CommandOfCourseDetailsTestQuestionListOfMyClassInTeacher
                      {
                          DeliveryParam = new ClassQuestionParams
                                          {
                                              ClassId = classId,
                                              CourseId = courseId,
                                              PageIndex = 1,
                                              PageSize = int.MaxValue
                                          }
                      };
            cmd.NotifyResult += TestQuestionList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Appends the question statistics to the items cleared by TestTotal_NotifyResult.
        /// </summary>
        private void TestQuestionList_NotifyResult(Command cmd)
        {
            try
            {
                // The viewer is told the result before the failure check, so it learns of failures
                // as well as successes.
                TestIncrementalViewer.Notify(cmd.LoadResult);
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(1, LoadState.Failed);
                    if (TestTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }
                ShowLoadStateLayout(1, LoadState.Success);
                // The result is a paged list. Only its Items are used; the paging data is ignored
                // because one page holds everything.
                var temp = (VeldaRel.Util.Paged.PagedList<ClassCourseQuestionStatListModel>)cmd.Model;
                var questionStats = temp.Items;
                // A null or empty list leaves the panel empty. A toast is shown only while the
                // test panel is visible.
                if (questionStats == null || questionStats.Count == 0)
                {
                    if (TestTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage("暂无测验统计信息.");
                    }
                }
                else
                {
                    _detailsViewModel.AddTestInfoItems(questionStats);
                    if (TestIncrementalViewer.IncreaseListBox.Items.Count > 0)
                    {
                        // Scrolls back to the first question, so a reload does not keep the old
                        // scroll position.
                        TestIncrementalViewer.IncreaseListBox.ScrollIntoView(TestIncrementalViewer.IncreaseListBox.Items[0]);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        #endregion PostNew_Test_Question_List
        
        #region Select Answer Total Part
        /// <summary>
        /// Retries the answer totals with the current _isObjective, which is the last value set by
        /// Config or OnSelectAnswerTotal.
        /// </summary>
        private void OnTryLoadAnswerTotal()
        {
            ShowLoadStateLayout(6, LoadState.Loading);
            PostNewAnswerTotalCommand(_classId, _courseId, _isObjective);
        }

        private void ShowAnswerTotalInfoGrid(bool visible)
        {
            AnswerTotalInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowAnswerTotalLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                AnswerTotalLoadWaiting.SetLayoutState((bool)loading);
            }
            AnswerTotalLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Selecting the tab always starts from the objective view: the flag and the objective
        /// button are reset before the request.
        /// </summary>
        private void OnSelectAnswerTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(6);
            ShowLoadStateLayout(6, LoadState.Loading);
            _isObjective = true;
            ObjectiveButton.IsChecked = true;
            PostNewAnswerTotalCommand(_classId, _courseId, _isObjective);
        }

        /// <summary>
        /// A dispatcher between the two statistics kinds. Both are shown in the same panel 6 with
        /// the same handler shape.
        /// </summary>
        private void PostNewAnswerTotalCommand(int classId, int courseId, bool isObjective)
        {
            if (isObjective)
            {
                PostNewObjectiveAnswertTotalCommand(classId, courseId);
            }
            else
            {
                PostNewSubjectiveAnswertTotalCommand(classId, courseId);
            }
        }

        /// <summary>
        /// Requests the objective statistics, which are grouped by correct rate.
        /// </summary>
        private void PostNewObjectiveAnswertTotalCommand(int classId, int courseId)
        {
            var cmd = new CommandOfGetObjectiveStatiByCorrectRateList
                      {
                          UriParam = new ClassCourseDetailsParams
                                     {
                                         ClassId = classId,
                                         CourseId = courseId
                                     }
                      };

            cmd.NotifyResult += GetObjectiveStatiByCorrectRateList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Replaces the answer-total items with the objective statistics.
        /// </summary>
        private void GetObjectiveStatiByCorrectRateList_NotifyResult(Command cmd)
        {
            try
            {
                // The viewer is told the result before the failure check, so it learns of failures
                // as well as successes.
                AnswerTotalIncrementalViewer.Notify(cmd.LoadResult);
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(6, LoadState.Failed);
                    if (AnswerTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }
                ShowLoadStateLayout(6, LoadState.Success);
                // The old items are cleared only after a success, so a failed request leaves the
                // previous list in place behind the failed layout.
                _detailsViewModel.ResetAnswerTotalInfo();
                var statis = (IList<WatchCountStatiModel>)cmd.Model;
                // A null or empty list leaves the cleared list empty and may toast. The visibility
                // test here is on the inner info grid, not on the outer panel used in the failure
                // branch.
                if (statis == null || statis.Count == 0)
                {
                    if (AnswerTotalInfoGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage("暂无客观题作答统计信息.");
                    }
                }
                else
                {
                    _detailsViewModel.AddAnswerTotalItems(statis);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Requests the subjective statistics, which are grouped by score. Its handler fills the
        /// same answer-total list as the objective one.
        /// </summary>
        private void PostNewSubjectiveAnswertTotalCommand(int classId, int courseId)
        {
            var cmd = new CommandOfGetSubjectiveStatiByScoreList
            {
                UriParam = new ClassCourseDetailsParams
                {
                    ClassId = classId,
                    CourseId = courseId
                }
            };

            cmd.NotifyResult += GetSubjectiveStatiByScoreList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// The same flow as the objective handler. Both results are cast to
        /// IList&lt;WatchCountStatiModel&gt; and fill the same list.
        /// </summary>
        private void GetSubjectiveStatiByScoreList_NotifyResult(Command cmd)
        {
            try
            {
                AnswerTotalIncrementalViewer.Notify(cmd.LoadResult);
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(6, LoadState.Failed);
                    if (AnswerTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }
                ShowLoadStateLayout(6, LoadState.Success);
                // The old items are cleared only after a success, so a failed request leaves the
                // previous list in place behind the failed layout.
                _detailsViewModel.ResetAnswerTotalInfo();
                var statis = (IList<WatchCountStatiModel>)cmd.Model;
                if (statis == null || statis.Count == 0)
                {
                    if (AnswerTotalInfoGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage("暂无主观题作答统计信息数据信息.");
                    }
                }
                else
                {
                    _detailsViewModel.AddAnswerTotalItems(statis);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Switches to the objective view without updating _isObjective, so OnTryLoadAnswerTotal
        /// keeps following the last value set by Config or OnSelectAnswerTotal.
        /// </summary>
        private void OnSelectObjectiveAnswerTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(6);
            ShowLoadStateLayout(6, LoadState.Loading);
            PostNewObjectiveAnswertTotalCommand(_classId, _courseId);
        }

        /// <summary>
        /// Loads the subjective view and leaves _isObjective untouched, as the objective handler
        /// does.
        /// </summary>
        private void OnSelectSubjectiveAnswerTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(6);
            ShowLoadStateLayout(6, LoadState.Loading);
            PostNewSubjectiveAnswertTotalCommand(_classId, _courseId);
        }
        #endregion Select Answer Total Part


        #region Select Watch TotalPart
        /// <summary>
        /// Reloads the watch list through the same command and handler as OnSelectWatchTotal.
        /// </summary>
        private void OnTryLoadWatchTotal()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            PostNewWatchTotalCommand(_classId, _courseId);
        }

        private void ShowWatchTotalInfoGrid(bool visible)
        {
            WatchTotalInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowWatchTotalLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                WatchTotalLoadWaiting.SetLayoutState((bool)loading);
            }
            WatchTotalLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Tab handler: shows panel 2, sets its loading layout and requests the watch list.
        /// </summary>
        private void OnSelectWatchTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(2);
            ShowLoadStateLayout(2, LoadState.Loading);
            PostNewWatchTotalCommand(_classId, _courseId);
        }

        #region PostNew_Watch_Total
        /// <summary>
        /// Requests the per-student watch list for this class and course.
        /// </summary>
        private void PostNewWatchTotalCommand(int classId, int courseId)
        {
            var cmd = new CommandOfGetClassCourseWatchListOfMyClassInTeacher
                      {
                          UriParam = new ClassCourseDetailsParams
                          {
                              ClassId = classId,
                              CourseId = courseId
                          }
                      };
            cmd.NotifyResult += WatchTotal_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Replaces the watch items with the server's list. Step 2 moves to Success before the data
        /// is checked.
        /// </summary>
        private void WatchTotal_NotifyResult(Command cmd)
        {
            try
            {
                WatchIncrementalViewer.Notify(cmd.LoadResult);
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(2, LoadState.Failed);
                    if (WatchTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }
                ShowLoadStateLayout(2, LoadState.Success);
                // The old items are cleared only after a success, so a failed request leaves the
                // previous list visible behind the failed layout.
                _detailsViewModel.ResetWatchInfo();
                // A null or empty list leaves the watch list empty. A toast is shown only while
                // panel 2 is visible.
                var models = (IList<ClassCourseWatchModel>)cmd.Model;
                if (models == null || models.Count == 0)
                {
                    if (WatchTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage("暂无观看信息数据信息.");
                    }
                }
                else
                {
                    _detailsViewModel.AddWatchInfoItems(models);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        #endregion PostNew_Watch_Total
        #endregion Select Watch TotalPart

        #region Select WatchCount TotalPart
        /// <summary>
        /// Retries the watch-count statistics on panel 5.
        /// </summary>
        private void OnTryLoadWatchCountTotal()
        {
            ShowLoadStateLayout(5, LoadState.Loading);
            PostNewWatchCountTotalCommand(_classId, _courseId);
        }

        private void ShowWatchCountTotalInfoGrid(bool visible)
        {
            WatchCountTotalInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowWatchCountTotalLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                WatchCountTotalLoadWaiting.SetLayoutState((bool)loading);
            }
            WatchCountTotalLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Tab handler: shows panel 5, sets its loading layout and requests the watch-count
        /// statistics.
        /// </summary>
        private void OnSelectWatchCountTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(5);
            ShowLoadStateLayout(5, LoadState.Loading);
            PostNewWatchCountTotalCommand(_classId, _courseId);
        }

        #region PostNew_WatchCount_Total
        /// <summary>
        /// Requests the watch-count statistics, which arrive wrapped in a
        /// ClassCourseWatchCountModel.
        /// </summary>
        private void PostNewWatchCountTotalCommand(int classId, int courseId)
        {
            var cmd = new CommandOfGetClassCourseWatchCountListOfMyClassInTeacher
                      {
                          UriParam = new ClassCourseDetailsParams
                                     {
                                         ClassId = classId,
                                         CourseId = courseId
                                     }
                      };
            cmd.NotifyResult += WatchCountTotal_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Replaces the watch-count items with the list inside the returned model.
        /// </summary>
        private void WatchCountTotal_NotifyResult(Command cmd)
        {
            try
            {
                WatchCountIncrementalViewer.Notify(cmd.LoadResult);
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(5, LoadState.Failed);
                    if (WatchCountTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }
                ShowLoadStateLayout(5, LoadState.Success);
                _detailsViewModel.ResetWatchCountInfo();
                // A null model throws on the next line, and the catch only logs it. The loading
                // layout has already been set to Success by then.
                var viewModel = (ClassCourseWatchCountModel)cmd.Model;
                // Only WatchCountStatiList is used from the model.
                var statis = viewModel.WatchCountStatiList;
                if (statis == null || statis.Count == 0)
                {
                    if (WatchCountTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage("暂无作答时间统计信息数据信息.");
                    }
                }
                else
                {
                    _detailsViewModel.AddWatchCountInfoItems(statis);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        #endregion PostNew_WatchCount_Total
        #endregion Select WatchCount TotalPart

        #region Select AnswerTime TotalPart
        /// <summary>
        /// Retries the answer-time list on panel 3.
        /// </summary>
        private void OnTryLoadAnswerTimeTotal()
        {
            ShowLoadStateLayout(3, LoadState.Loading);
            PostNewAnswerTimeTotalCommand(_classId, _courseId);
        }

        private void ShowAnswerTimeTotalInfoGrid(bool visible)
        {
            AnswerTimeTotalInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowAnswerTimeTotalLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                AnswerTimeTotalLoadWaiting.SetLayoutState((bool)loading);
            }
            AnswerTimeTotalLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Tab handler: shows panel 3, sets its loading layout and requests the answer-time list.
        /// </summary>
        private void OnSelectAnswerTimeTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(3);
            ShowLoadStateLayout(3, LoadState.Loading);
            PostNewAnswerTimeTotalCommand(_classId, _courseId);
        }

        #region PostNew_AnswerTime_Total
        /// <summary>
        /// Requests the answer times. The result uses the same model type as the watch list,
        /// ClassCourseWatchModel.
        /// </summary>
        private void PostNewAnswerTimeTotalCommand(int classId, int courseId)
        {
            var cmd = new CommandOfGetClassCourseAnswerTimeListOfMyClassInTeacher
            {
                UriParam = new ClassCourseDetailsParams
                {
                    ClassId = classId,
                    CourseId = courseId
                }
            };
            cmd.NotifyResult += AnswerTimeTotal_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Replaces the answer-time items.
        /// </summary>
        private void AnswerTimeTotal_NotifyResult(Command cmd)
        {
            try
            {
                AnswerTimeIncrementalViewer.Notify(cmd.LoadResult);
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(3, LoadState.Failed);
                    if (AnswerTimeTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }
                ShowLoadStateLayout(3, LoadState.Success);
                // The old items are cleared only after a success, so a failed request leaves the
                // previous answer times in place.
                _detailsViewModel.ResetAnswerTimeInfo();
                var models = (IList<ClassCourseWatchModel>)cmd.Model;
                if (models == null || models.Count == 0)
                {
                    if (AnswerTimeTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage("暂无作答时间统计信息数据信息.");
                    }
                }
                else
                {
                    _detailsViewModel.AddAnswerTimeInfoItems(models);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        #endregion PostNew_AnswerTime_Total

        #endregion Select AnswerTime TotalPart

        #region Select AnswerDuration TotalPart
        /// <summary>
        /// Retries the answer-duration statistics on panel 4.
        /// </summary>
        private void OnTryLoadAnswerDurationTotal()
        {
            ShowLoadStateLayout(4, LoadState.Loading);
            PostNewAnswerDurationTotalCommand(_classId, _courseId);
        }

        private void ShowAnswerDurationTotalInfoGrid(bool visible)
        {
            AnswerDurationTotalInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowAnswerDurationTotalLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                AnswerDurationTotalLoadWaiting.SetLayoutState((bool)loading);
            }
            AnswerDurationTotalLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Tab handler: shows panel 4, sets its loading layout and requests the answer durations.
        /// </summary>
        private void OnSelectAnswerDurationTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(4);
            ShowLoadStateLayout(4, LoadState.Loading);
            PostNewAnswerDurationTotalCommand(_classId, _courseId);
        }

        #region PostNew_AnswerDruation_Total
        /// <summary>
        /// Requests the answer durations, which arrive with an average duration and a per-student
        /// list.
        /// </summary>
        private void PostNewAnswerDurationTotalCommand(int classId, int courseId)
        {
            var cmd = new CommandOfGetClassCourseAnswerDurationListOfMyClassInTeacher
            {
                UriParam = new ClassCourseDetailsParams
                {
                    ClassId = classId,
                    CourseId = courseId
                }
            };
            cmd.NotifyResult += AnswerDurationTotal_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Stores the average duration and replaces the duration items.
        /// </summary>
        private void AnswerDurationTotal_NotifyResult(Command cmd)
        {
            try
            {
                AnswerDurationIncrementalViewer.Notify(cmd.LoadResult);
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(4, LoadState.Failed);
                    if (AnswerDurationTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }
                ShowLoadStateLayout(4, LoadState.Success);
                _detailsViewModel.ResetAnswerDurationInfo();
                var model = (ClassCourseAnswerDurationModel)cmd.Model;
                // The average is stored even when the list below is empty, so the panel can show
                // an average with no rows.
                _detailsViewModel.AveDuration = model.AveDuration;
                var models = model.AnswerStatiList;
                if (models == null || models.Count == 0)
                {
                    if (AnswerDurationTotalGrid.Visibility == Visibility.Visible)
                    {
                        ToastMessage("暂无作答时长统计信息数据信息.");
                    }
                }
                else
                {
                    _detailsViewModel.AddAnswerDurationInfoItems(models);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        #endregion PostNew_AnswerDruation_Total

        #endregion Select AnswerDuration TotalPart


        #region SwitchCourseTotalContentPart

        /// <summary>
        /// Each of the six panels is shown only when part equals its number: 1 test, 2 watch, 3
        /// answer time, 4 answer duration, 5 watch count, 6 answer total. For example, part 6 shows
        /// only AnswerTotalGrid. Any other number, such as 0, hides all six.
        /// </summary>
        private void ShowTotalPart(int part)
        {
            TestTotalGrid.Visibility = (part == 1 ? Visibility.Visible : Visibility.Collapsed);
            WatchTotalGrid.Visibility = (part == 2 ? Visibility.Visible : Visibility.Collapsed);
            AnswerTimeTotalGrid.Visibility = (part == 3 ? Visibility.Visible : Visibility.Collapsed);
            AnswerDurationTotalGrid.Visibility = (part == 4 ? Visibility.Visible : Visibility.Collapsed);
            WatchCountTotalGrid.Visibility = (part == 5 ? Visibility.Visible : Visibility.Collapsed);
            AnswerTotalGrid.Visibility = (part == 6 ? Visibility.Visible : Visibility.Collapsed);
        }
        
        /// <summary>
        /// Step 0 is the course info area, and steps 1–6 are the panels numbered as in
        /// ShowTotalPart. Loading hides the content and shows the waiting control in loading mode.
        /// Failed keeps the content hidden and puts the waiting control in failed mode. Success
        /// shows the content and hides the waiting control. A step outside 0–6, or any other state,
        /// changes nothing.
        /// </summary>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            if (step == 0)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowCourseInfoPanel(false);
                        ShowCourseInfoLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowCourseInfoPanel(false);
                        ShowCourseInfoLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowCourseInfoPanel(true);
                        // On success the waiting control's mode is left as it was, because only
                        // its visibility is changed.
                        ShowCourseInfoLoadWaiting(false);
                        break;
                }
            }
            else if (step == 1)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowTestTotalInfoGrid(false);
                        ShowTestTotalLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowTestTotalInfoGrid(false);
                        ShowTestTotalLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowTestTotalInfoGrid(true);
                        ShowTestTotalLoadWaiting(false);
                        break;
                }
            }
            else if (step == 2)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowWatchTotalInfoGrid(false);
                        ShowWatchTotalLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowWatchTotalInfoGrid(false);
                        ShowWatchTotalLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowWatchTotalInfoGrid(true);
                        ShowWatchTotalLoadWaiting(false);
                        break;
                }
            }
            else if (step == 3)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowAnswerTimeTotalInfoGrid(false);
                        ShowAnswerTimeTotalLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowAnswerTimeTotalInfoGrid(false);
                        ShowAnswerTimeTotalLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowAnswerTimeTotalInfoGrid(true);
                        ShowAnswerTimeTotalLoadWaiting(false);
                        break;
                }
            }
            else if (step == 4)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowAnswerDurationTotalInfoGrid(false);
                        ShowAnswerDurationTotalLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowAnswerDurationTotalInfoGrid(false);
                        ShowAnswerDurationTotalLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowAnswerDurationTotalInfoGrid(true);
                        ShowAnswerDurationTotalLoadWaiting(false);
                        break;
                }
            }
            else if (step == 5)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowWatchCountTotalInfoGrid(false);
                        ShowWatchCountTotalLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowWatchCountTotalInfoGrid(false);
                        ShowWatchCountTotalLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowWatchCountTotalInfoGrid(true);
                        ShowWatchCountTotalLoadWaiting(false);
                        break;
                }
            }
            else if (step == 6)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowAnswerTotalInfoGrid(false);
                        ShowAnswerTotalLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowAnswerTotalInfoGrid(false);
                        ShowAnswerTotalLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowAnswerTotalInfoGrid(true);
                        ShowAnswerTotalLoadWaiting(false);
                        break;
                }
            }
        }
        #endregion SwitchCourseTotalContentPart

        #region MarkRating
        /// <summary>
        /// Opens the rating viewer in its teacher comment mode: IsStudent is false and IsComment is
        /// true.
        /// </summary>
        private void OnWatchRating(object sender, RoutedEventArgs e)
        {
            ShowMarkRatingViewer();
            var info = new CommentConfigInfo
                       {
                          IsStudent = false,
                          IsComment = true
                       };
            // Config runs after ShowMarkRatingViewer because that method creates the viewer on
            // first use. Course id comes before class id here.
            _markRatingViewer.Config(info, _courseId, _classId);
        }

        /// <summary>
        /// Creates the viewer once and adds it to the app's view container. Later calls reuse it
        /// while it is still open.
        /// </summary>
        private void ShowMarkRatingViewer()
        {
            if (_markRatingViewer == null)
            {
                _markRatingViewer = new MakeRatingAndCommentViewer();
                _markRatingViewer.Complete += _markRatingViewer_Complete;
                App.ViewContainer().Add(_markRatingViewer);
            }
        }

        /// <summary>
        /// Removes the viewer from the container, unsubscribes the handler and drops the reference,
        /// so the next open builds a new viewer.
        /// </summary>
        private void HideMarkRatingViewer()
        {
            if (_markRatingViewer != null)
            {
                App.ViewContainer().Remove(_markRatingViewer);
                _markRatingViewer.Complete -= _markRatingViewer_Complete;
                _markRatingViewer = null;
            }
        }

        /// <summary>
        /// Closing the rating viewer discards it entirely rather than just hiding it.
        /// </summary>
        private void _markRatingViewer_Complete()
        {
            HideMarkRatingViewer();
        }
        #endregion MarkRating

        #region WatchQuestionTestTotal

        /// <summary>
        /// The control is created on first use and placed into QuestionTestTotalContentControl. The
        /// host is made visible on every call, including reuse.
        /// </summary>
        private void ShowQuestionTestTotalControl()
        {
            if (_questionTestTotalControl == null)
            {
                _questionTestTotalControl = new QuestionTestTotalControl();
                _questionTestTotalControl.Complete += _questionTestTotalControl_Complete;
                QuestionTestTotalContentControl.Content = _questionTestTotalControl;
            }
            QuestionTestTotalContentControl.Visibility = Visibility.Visible;
        }

        private void _questionTestTotalControl_Complete()
        {
            HideQuestionTestTotalControl();
        }

        /// <summary>
        /// Clears the content and the reference, so the next question click builds a new control.
        /// The host is collapsed even when no control exists.
        /// </summary>
        private void HideQuestionTestTotalControl()
        {
            if (_questionTestTotalControl != null)
            {
                _questionTestTotalControl.Complete -= _questionTestTotalControl_Complete;
                QuestionTestTotalContentControl.Content = null;
                _questionTestTotalControl = null;
            }
            QuestionTestTotalContentControl.Visibility = Visibility.Collapsed;
        }
        #endregion WatchQuestionTestTotal
    }
}
