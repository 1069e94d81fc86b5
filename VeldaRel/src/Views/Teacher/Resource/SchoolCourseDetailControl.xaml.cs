/*
 * Shows a detail panel for one school resource, which is either a course (a micro-course, a video
 * or a homework sheet) or a learn plan or design, and opens overlay views for playback,
 * publishing, rating, test questions and related info. A caller starts a load through one of the
 * Watch*DetailInfo methods. Each of these resets the shared view model, records the id and
 * resource type, and starts the delay timer, whose tick sends the requests. For a course the
 * requests form a chain: a watch log, then the course detail, then its comment status, then the
 * classes it is published to. Each failure shows a toast and puts the matching waiting indicator
 * into its Repeat state. Overlays are created on demand through ViewManager and are removed,
 * unsubscribed and set to null when they finish.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Course;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views.Common.Evaluation;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Common.Play;
using VeldaRel.Views.Common.VideoImport;
using VeldaRel.Views.Container;
using VeldaRel.Views.Teacher.MyCourse;
using VeldaRel.Views.Teacher.MyCourse.Course;
using VeldaRel.Views.Teacher.MyCourse.Question;

namespace VeldaRel.Views.Teacher.Resource
{
    /// <summary>
    /// SchoolCourseDetailControl.xaml 的交互逻辑
    /// </summary>
    public partial class SchoolCourseDetailControl
    {
        /// <summary>
        /// Holds all state for the resource being shown and is the DataContext of DetailGrid. Every
        /// Watch* call resets it, and every request callback reads Id, ResourceType and Guid from
        /// it rather than from its own arguments.
        /// </summary>
        private readonly ResourceDetailViewModel _detailsViewModel =
            new ResourceDetailViewModel();

        /// <summary>
        /// Defers the detail requests until its tick fires, using the SiteConst.SelectInterval
        /// period. The Watch*DetailInfo methods start it after the view model has been filled.
        /// </summary>
        private readonly DelayTimer _delayTimer =
           new DelayTimer(SiteConst.SelectInterval);

        /// <summary>
        /// Player for non-video course content. It is set only while the player is open, and
        /// ShowPlayerViewer uses the null check to avoid adding a second one.
        /// </summary>
        private PlayerViewer _playerViewer;

        /// <summary>
        /// Player for video content. It is cleared only by its Goback handler.
        /// </summary>
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;

        /// <summary>
        /// Each of these overlay fields follows the same lifecycle: a Show method adds the overlay
        /// and subscribes to it once, and a Hide method removes it, unsubscribes and clears the
        /// field.
        /// </summary>
        private PublishCourseControl _publishCourseControl;

        private SubmitEvaluationControl _submitEvaluationControl;

        private WatchEvaluationControl _watchEvaluationControl;

        private TestQuestionsControl _testQuestionsControl;

        /// <summary>
        /// Raised with the related-info request built in OnRelevantInfo, so that the host can open
        /// its own view.
        /// </summary>
        public event Action<RelatedInfo> WatchRelatedInfo;

        protected virtual void OnWatchRelatedInfo(RelatedInfo info)
        {
            if (WatchRelatedInfo != null) WatchRelatedInfo(info);
        }

        /// <summary>
        /// Raised only after a plan or design delete request succeeds, so that the host can close
        /// or refresh this panel.
        /// </summary>
        public event Action DeleteCourse;

        protected virtual void OnDeleteCourse()
        {
            if (DeleteCourse != null) DeleteCourse();
        }

        /// <summary>
        /// DataContext is set on DetailGrid only. Bindings outside that grid do not see the view
        /// model.
        /// </summary>
        public SchoolCourseDetailControl()
        {
            InitializeComponent();

            DetailGrid.DataContext = _detailsViewModel;

            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        /// <summary>
        /// Sends the first request for whatever the view model was set to. For a course it logs a
        /// watch first, and AddWatchLog_NotifyResult then fetches the detail. Plans and designs
        /// fetch their detail directly.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            if (_detailsViewModel.ResourceType == ResourceType.Course)
            {
                PostAddTeacherWatchLogCommand(_detailsViewModel.Id);
            }
            else
            {
                PostNewGetResourceCourseDetailCommand(_detailsViewModel.Id, _detailsViewModel.ResourceType);
            }
            return true;
        }

        /// <summary>
        /// Builds playback info for a resource rather than a class. No class id, guid or course
        /// object is given, and the watch log and comment prompt are both requested.
        /// </summary>
        private void Detail_OnPlayCourse(object sender, RoutedEventArgs e)
        {
            var info = new CoursePlayInfo
            {
                PlayType = PlayType.Resource,
                ContentType = _detailsViewModel.CourseContentType,
                Name = _detailsViewModel.Name,
                Course = null,
                ClassId = 0,
                CourseId = _detailsViewModel.Id,
                Guid = string.Empty,
                IsNewCourse = false,
                IsRelatedCourse = false,
                NeedWatchLog = true,
                NeedComment = true
            };

            OnPlayCourse(info);
        }

        /// <summary>
        /// Picks the player by content type. Video uses the Baidu player, and every other content
        /// type, including homework, uses PlayerViewer. Both players are opened in the teacher
        /// client mode.
        /// </summary>
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                ShowBaiduVideoPlayer();
                _baiduVideoPlayerViewer.OpenVideoCourse(DradarelClientType.Teacher, info);
            }
            else
            {
                ShowPlayerViewer();
                _playerViewer.OpenCourse(DradarelClientType.Teacher, info);
            }
        }

        /// <summary>
        /// Subscribes only when the viewer is created, so calling this again while the viewer is
        /// open does not register the handlers twice.
        /// </summary>
        private void ShowPlayerViewer()
        {
            if (_playerViewer == null)
            {
                _playerViewer = ViewManager.Instance().Add<PlayerViewer>();
                _playerViewer.FinishRecord += PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord += PlayerViewer_OnContinueRecord;
                _playerViewer.Goback += PlayerViewer_OnGoback;
            }
        }

        /// <summary>
        /// Finishing or continuing a recording closes the player without touching the comment flag.
        /// Only Goback reports whether a comment was made.
        /// </summary>
        private void PlayerViewer_OnFinishRecord()
        {
            RemovePlayer();
        }

        private void PlayerViewer_OnContinueRecord(int time)
        {
            RemovePlayer();
        }

        /// <summary>
        /// The comment flag is updated before the player is removed, while the view model still
        /// describes the course that was played.
        /// </summary>
        private void PlayerViewer_OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            UpdateComment(courseId, isMarkComment);

            RemovePlayer();
        }

        /// <summary>
        /// Removes the view and then detaches all three handlers. The field is then cleared, so the
        /// next playback creates a fresh viewer.
        /// </summary>
        private void RemovePlayer()
        {
            if (_playerViewer != null)
            {
                ViewManager.Instance().Remove(_playerViewer);
                _playerViewer.FinishRecord -= PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord -= PlayerViewer_OnContinueRecord;
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }

        private void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = ViewManager.Instance().Add<BaiduVideoPlayerViewer>();
                _baiduVideoPlayerViewer.Goback += _baiduVideoPlayerViewer_Goback;
            }
        }

        /// <summary>
        /// Unlike PlayerViewer, this player only reports going back, so this is the only path that
        /// closes it and clears the field.
        /// </summary>
        private void _baiduVideoPlayerViewer_Goback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            UpdateComment(courseId, isMarkComment);

            _baiduVideoPlayerViewer.Goback -= _baiduVideoPlayerViewer_Goback;
            ViewManager.Instance().Remove(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer = null;
        }

        /// <summary>
        /// Marks the shown resource as commented only when the player says a comment was made and
        /// the ids match. For example, a Goback for course 12 while course 15 is displayed leaves
        /// IsComment unchanged.
        /// </summary>
        public void UpdateComment(int courseId, bool isMarkComment)
        {
            if (isMarkComment && _detailsViewModel.Id == courseId)
            {
                _detailsViewModel.IsComment = true;
            }
        }

        /// <summary>
        /// Shows the tag text as a toast instead of opening another view.
        /// </summary>
        private void OnClickTag(object sender, RoutedEventArgs e)
        {
            if (_detailsViewModel != null)
            {
                ToastMessage(_detailsViewModel.Tag);
            }
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(message, null);
        }

        /// <summary>
        /// Copies the displayed course's metadata into the publish request. Tags are flattened with
        /// GetTagStr, deletion is disallowed, and the current published-class Items are passed on
        /// so the publish view can see the existing targets.
        /// </summary>
        private void OnPublishCourse(object sender, RoutedEventArgs e)
        {
            var info = new CourseAboutPublishInfo()
            {
                CourseId = _detailsViewModel.Id,
                CourseName = _detailsViewModel.Name,
                Duration = _detailsViewModel.Duration,
                SubjectId = _detailsViewModel.SubjectId,
                SubjectName = _detailsViewModel.SubjectName,
                Guid = _detailsViewModel.Guid,
                StageId = _detailsViewModel.StageId,
                StageName = _detailsViewModel.StageName,
                GradeId = _detailsViewModel.GradeId,
                GradeName = _detailsViewModel.GradeName,
                Tag = _detailsViewModel.TagItems.GetTagStr(),
                CanDelete = false
            };

            OnPublishCourse(CourseSourceType.Resource, IntoPublishType.Publish, info, _detailsViewModel.Items);
        }

        /// <summary>
        /// The overlay is shown before it is configured, because Config needs the instance that
        /// ShowPublishCourseControl may have just created.
        /// </summary>
        protected virtual void OnPublishCourse(CourseSourceType sourceType, IntoPublishType intoType,
           CourseAboutPublishInfo info, ObservableCollection<PublishClassInfos> classlist)
        {
            ShowPublishCourseControl();
            _publishCourseControl.SetTeacherPublish(true, false);
            _publishCourseControl.Config(sourceType, null, intoType, info, classlist);
        }

        private void ShowPublishCourseControl()
        {
            if (_publishCourseControl == null)
            {
                _publishCourseControl = ViewManager.Instance().Add<PublishCourseControl>();
                _publishCourseControl.Complete += PublishCourseControl_OnComplete;
                _publishCourseControl.UpdateClassList += PublishCourseControl_OnUpdateClassList;
            }
        }

        private void HidePublishCourseControl()
        {
            if (_publishCourseControl != null)
            {
                ViewManager.Instance().Remove(_publishCourseControl);
                _publishCourseControl.Complete -= PublishCourseControl_OnComplete;
                _publishCourseControl.UpdateClassList -= PublishCourseControl_OnUpdateClassList;
                _publishCourseControl = null;
            }
        }

        /// <summary>
        /// Adapter from the publish control's event signature to UpdateClassList, which needs a ref
        /// argument and so cannot be subscribed directly.
        /// </summary>
        private void PublishCourseControl_OnUpdateClassList(CourseSourceType sourceType, DradarelCourse dradarelCourse, int courseId,
          IntoPublishType type, int count)
        {
            UpdateClassList(sourceType, ref dradarelCourse, courseId, type, count);
        }

        /// <summary>
        /// Reloads the published-class list after a publish change. Only the view model's Guid is
        /// used to build the request, and the list is reset first so the reload starts from an
        /// empty list.
        /// </summary>
        public void UpdateClassList(CourseSourceType sourceType, ref DradarelCourse dradarelCourse, int courseId,
            IntoPublishType type, int count)
        {
            _detailsViewModel.ResetPublishClassList();
            ShowPublishClassListLoadStateLayout(LoadState.Loading);
            PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
        }

        private void PublishCourseControl_OnComplete()
        {
            HidePublishCourseControl();
        }

        /// <summary>
        /// Asks for page 1 with a page size of Int32.MaxValue, so every published class arrives in
        /// a single response. The classes are sorted by creation time in descending order.
        /// </summary>
        private void PostNewGetPublishClassListCommand(string guid)
        {
            var delivery = new CommandOfGetCloudCoursePublishClassList
            {
                DeliveryParam = new CloudCoursePublishClassListParam
                {
                    Guid = guid,
                    OrderAsc = false,
                    OrderBy = SiteConst.CreateTimeOrderBy,
                    PageIndex = 1,
                    PageSize = Int32.MaxValue
                }
            };

            delivery.NotifyResult += ClassList_NotifyResult;

            BusinessCommandManager.Start(delivery);
        }

        /// <summary>
        /// On success the waiting indicator completes first. A null or empty result then returns
        /// early and leaves Items as it was, so callers that need an empty list reset it
        /// beforehand, as UpdateClassList does. Otherwise Items is replaced and PublishCount is set
        /// to the number of classes returned.
        /// </summary>
        private void ClassList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowPublishClassListLoadStateLayout(LoadState.Repeat);
            }
            else
            {
                ShowPublishClassListLoadStateLayout(LoadState.Complete);

                var classList = (IList<ClassListModel>)cmd.Model;
                if (classList == null || classList.Count == 0)
                {
                    return;
                }

                _detailsViewModel.Items.Clear();
                _detailsViewModel.PublishCount = classList.Count;
                _detailsViewModel.Add(classList);
            }
        }

        /// <summary>
        /// Opens the rating form only for an uncommented video or homework resource. All other
        /// cases open the read-only evaluation view. For example, a micro-course always goes to the
        /// read-only view, as does a video that has already been commented. Both views get class id
        /// 0.
        /// </summary>
        private void OnMarkRating(object sender, RoutedEventArgs e)
        {
            if (!_detailsViewModel.IsComment
                && (_detailsViewModel.CourseContentType == DradarelCourseContentType.Video
                || _detailsViewModel.CourseContentType == DradarelCourseContentType.Homework))
            {
                ShowSubmitEvaluationControl();
                _submitEvaluationControl.Config(_detailsViewModel.Mode, _detailsViewModel.Id, 0);
            }
            else
            {
                ShowWatchEvaluationControl();
                _watchEvaluationControl.Config(_detailsViewModel.Id, 0);
            }
        }

        private void ShowSubmitEvaluationControl()
        {
            if (_submitEvaluationControl == null)
            {
                _submitEvaluationControl = ViewManager.Instance().Add<SubmitEvaluationControl>();
                _submitEvaluationControl.EvaluateChanged += _submitEvaluationControl_OnEvaluateChanged;
                _submitEvaluationControl.Complete += _submitEvaluationControl_Complete;
            }
        }

        private void HideSubmitEvaluationControl()
        {
            if (_submitEvaluationControl != null)
            {
                ViewManager.Instance().Remove(_submitEvaluationControl);
                _submitEvaluationControl.EvaluateChanged -= _submitEvaluationControl_OnEvaluateChanged;
                _submitEvaluationControl.Complete -= _submitEvaluationControl_Complete;
                _submitEvaluationControl = null;
            }
        }

        /// <summary>
        /// Saves the new score as a decimal and marks the resource as commented. The next
        /// OnMarkRating click therefore opens the read-only view.
        /// </summary>
        private void _submitEvaluationControl_OnEvaluateChanged(double score)
        {
            _detailsViewModel.RatingScore = (decimal)score;
            _detailsViewModel.IsComment = true;
        }

        private void _submitEvaluationControl_Complete()
        {
            HideSubmitEvaluationControl();
        }

        private void ShowWatchEvaluationControl()
        {
            if (_watchEvaluationControl == null)
            {
                _watchEvaluationControl = ViewManager.Instance().Add<WatchEvaluationControl>();
                _watchEvaluationControl.Complete += _watchEvaluationControl_Complete;
            }
        }

        private void HideWatchEvaluationControl()
        {
            if (_watchEvaluationControl != null)
            {
                ViewManager.Instance().Remove(_watchEvaluationControl);
                _watchEvaluationControl.Complete -= _watchEvaluationControl_Complete;
                _watchEvaluationControl = null;
            }
        }

        private void _watchEvaluationControl_Complete()
        {
            HideWatchEvaluationControl();
        }


        /// <summary>
        /// ExtVersion is cast to int for RelatedInfo. Course is left null because the request comes
        /// from the resource library and not from a class course.
        /// </summary>
        private void OnRelevantInfo(object sender, RoutedEventArgs e)
        {
            var info = new RelatedInfo()
            {
                SourceType = CourseSourceType.Resource,
                ClientType = DradarelClientType.Teacher,
                Course = null,
                ExtGuid = _detailsViewModel.ExtGuid,
                ExtVersion = (int)_detailsViewModel.ExtVersion,
                ExtFile = _detailsViewModel.ExtFile,
                RelatedInfoCount = _detailsViewModel.RelatedInfoCount
            };

            OnWatchRelatedInfo(info);

        }

        /// <summary>
        /// Opens the question list only when QuestionCount is positive. Zero or a negative count
        /// shows a toast and stops.
        /// </summary>
        private void OnLookQuestions(object sender, RoutedEventArgs e)
        {
            if (!(_detailsViewModel.QuestionCount > 0))
            {
                ToastMessage("当前没有测验题");
                return;
            }

            ShowTestQuestionsControl();
            _testQuestionsControl.SetQuestions(_detailsViewModel.Id, CourseSourceType.Resource, _detailsViewModel.CourseContentType);

        }

        private void ShowTestQuestionsControl()
        {
            if (_testQuestionsControl == null)
            {
                _testQuestionsControl = ViewManager.Instance().Add<TestQuestionsControl>();
                _testQuestionsControl.Complete += TestQuestionsControl_Complete;
            }
        }

        private void HideTestQuestionsControl()
        {
            if (_testQuestionsControl != null)
            {
                ViewManager.Instance().Remove(_testQuestionsControl);
                _testQuestionsControl.Complete -= TestQuestionsControl_Complete;
                _testQuestionsControl = null;
            }
        }

        /// <summary>
        /// All four arguments are ignored. Finishing the questions view only closes it.
        /// </summary>
        private void TestQuestionsControl_Complete(DradarelCourse course, CourseSourceType sourceType,
          DradarelCourseContentType contentType, bool isNewHomework)
        {
            HideTestQuestionsControl();
        }

        /// <summary>
        /// Retries the published-class request without resetting Items, so classes already loaded
        /// stay until a non-empty result replaces them.
        /// </summary>
        private void OnTryLoadPublishClassList()
        {
            ShowPublishClassListLoadStateLayout(LoadState.Loading);
            PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
        }

        /// <summary>
        /// Deletes only after the user confirms. Plan maps to type 1 and Design maps to type 2. A
        /// Course resource matches neither case, so confirming does nothing for it.
        /// </summary>
        private void OnDeleteResource(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Application.Current.MainWindow, "确定要删除吗？", "提示",
                MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }


            var idList = new List<int>() { _detailsViewModel.Id };

            switch (_detailsViewModel.ResourceType)
            {
                case ResourceType.Plan:
                    PostDeletePlanDesignCommand(1, idList);
                    break;
                case ResourceType.Design:
                    PostDeletePlanDesignCommand(2, idList);
                    break;
            }
        }

        /// <summary>
        /// Retries the detail request for the current type. For a course this skips the watch log
        /// that the timer path sends first.
        /// </summary>
        private void OnTryLoadCourseDetail()
        {
            ShowCourseDetailLoadStateLayout(LoadState.Loading);
            PostNewGetResourceCourseDetailCommand(_detailsViewModel.Id, _detailsViewModel.ResourceType);
        }

        /// <summary>
        /// Sends the single id as a list, together with the signed-in account id.
        /// </summary>
        private void PostDeletePlanDesignCommand(int type, IList<int> idList)
        {
            var delivery = new CommandOfDeletePlanDesign
            {
                DeliveryParam = new DeletePlanDesignParams
                {
                    AccountId = UserConfigInfos.Instance().Id,
                    IdList = idList,
                    LearnOrTeachType = type
                }
            };

            delivery.NotifyResult += DeletePlanDesign_NotifyResult;

            BusinessCommandManager.Start(delivery);
        }

        /// <summary>
        /// The DeleteCourse event is raised only when the result is not Failed. On failure the
        /// error is shown and the panel stays as it is.
        /// </summary>
        private void DeletePlanDesign_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                OnDeleteCourse();
            }
        }

        /// <summary>
        /// Builds a different command for courses than for plans and designs. For a plan or design
        /// the enum's integer value is sent as Type, so the same request serves both. Any other
        /// ResourceType value sends nothing.
        /// </summary>
        private void PostNewGetResourceCourseDetailCommand(int id, ResourceType type)
        {
            switch (type)
            {
                case ResourceType.Course:

                    var deliveryCourse = new CommandOfGetResourceCourseDetail
                                    {
                                        UriParam = new CourseDetailParams
                                        {
                                            CourseId = id,
                                            TeacherId = UserConfigInfos.Instance().Id
                                        }
                                    };

                    deliveryCourse.NotifyResult += GetResourceCourseDetail_NotifyResult;

                    BusinessCommandManager.Start(deliveryCourse);
                    break;
                case ResourceType.Plan:
                case ResourceType.Design:

                    var delivery = new CommandOfGetPlanDesignDetail
                    {
                        UriParam = new PlanDesignDetailParams
                        {
                            LearnPlanId = id,
                            TeacherId = UserConfigInfos.Instance().Id,
                            Type = (int)type
                        }
                    };

                    delivery.NotifyResult += GetPlanDesignDetail_NotifyResult;

                    BusinessCommandManager.Start(delivery);
                    break;
            }

        }

        /// <summary>
        /// On success the course layout is not marked Complete yet, and the comment status is
        /// requested next. The detail stays in its loading state until
        /// GetCourseCommentInfo_NotifyResult succeeds.
        /// </summary>
        private void GetResourceCourseDetail_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowCourseDetailLoadStateLayout(LoadState.Repeat);
            }
            else
            {
                var model = (SchoolCourseDetailModel)cmd.Model;

                _detailsViewModel.SetSchoolCourseDetailModel(model);

                PostNewGetCourseCommentInfoCommand(_detailsViewModel.Id, 0);
            }
        }

        /// <summary>
        /// Plans and designs have no follow-up request. Success fills the view model and shows the
        /// resource layout straight away.
        /// </summary>
        private void GetPlanDesignDetail_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowResourceDetailLoadStateLayout(LoadState.Repeat);
            }
            else
            {
                ShowResourceDetailLoadStateLayout(LoadState.Complete);

                var model = (PlanDesignDetailModel)cmd.Model;

                _detailsViewModel.SetPlanDesignDetailModel(model);
            }
        }

        /// <summary>
        /// Comment status is requested for the signed-in account, with class id 0 as passed by the
        /// detail callback.
        /// </summary>
        private void PostNewGetCourseCommentInfoCommand(int courseId, int classId)
        {           
            var delivery = new CommandOfGetCourseCommented
            {
                DeliveryParam = new CourseCommentInfoParams
                {
                    AccountId = UserConfigInfos.Instance().Id,
                    CourseId = courseId,
                    TypeCode = 1,
                    ClassId = classId
                }
            };

            delivery.NotifyResult += GetCourseCommentInfo_NotifyResult;

            BusinessCommandManager.Start(delivery);
        }

        /// <summary>
        /// Final step of the course chain. It fills the comment state, reveals the course detail,
        /// and then starts loading the published classes. A failure here shows the whole course
        /// detail as retryable, even though the detail itself loaded.
        /// </summary>
        private void GetCourseCommentInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowCourseDetailLoadStateLayout(LoadState.Repeat);
            }
            else
            {
                var model = (CourseCommentStatusModel)cmd.Model;
                _detailsViewModel.SetCourseCommentInfoModel(model);
                ShowCourseDetailLoadStateLayout(LoadState.Complete);
                ShowPublishClassListLoadStateLayout(LoadState.Loading);
                PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
            }
        }

        /// <summary>
        /// Records that the signed-in teacher opened this course.
        /// </summary>
        private void PostAddTeacherWatchLogCommand(int courseId)
        {
            var delivery = new CommandOfAddCourseAccountWatch
                         {
                             UriParam = new CourseWatchLogParam
                             {
                                 CourseId = courseId,
                                 AccountId = UserConfigInfos.Instance().Id
                             }
                         };

            delivery.NotifyResult += AddWatchLog_NotifyResult;

            BusinessCommandManager.Start(delivery);
        }

        /// <summary>
        /// The result is not checked, so the detail is still fetched when logging the watch fails.
        /// </summary>
        private void AddWatchLog_NotifyResult(Command cmd)
        {
            PostNewGetResourceCourseDetailCommand(_detailsViewModel.Id, _detailsViewModel.ResourceType);
        }

        private void ShowCourseDetailInfoLayout(bool visible)
        {
            CourseDetailInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowResourceDetailInfoLayout(bool visible)
        {
            ResourceDetailInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowPublishClassListLayout(bool visible)
        {
            PublishClassListBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Hides the plan and design grid and shows the course grid only when state is Complete.
        /// The CourseDetailWaiting indicator is shared with the resource layout below.
        /// </summary>
        private void ShowCourseDetailLoadStateLayout(LoadState state)
        {
            ShowResourceDetailInfoLayout(false);
            ShowCourseDetailInfoLayout(state == LoadState.Complete);
            CourseDetailWaiting.State = state;
        }

        /// <summary>
        /// Forces the course detail grid visible, because the class list sits inside the course
        /// detail. The list itself shows only when state is Complete.
        /// </summary>
        private void ShowPublishClassListLoadStateLayout(LoadState state)
        {
            ShowCourseDetailInfoLayout(true);
            ShowPublishClassListLayout(state == LoadState.Complete);
            PublishClassListWaiting.State = state;
        }

        /// <summary>
        /// Mirror of the course layout method, driving the same CourseDetailWaiting indicator.
        /// Whichever method ran last decides which grid is visible.
        /// </summary>
        private void ShowResourceDetailLoadStateLayout(LoadState state)
        {
            ShowCourseDetailInfoLayout(false);
            ShowResourceDetailInfoLayout(state == LoadState.Complete);
            CourseDetailWaiting.State = state;
        }

        /// <summary>
        /// Clears the previous resource before anything else, so stale fields cannot show while the
        /// new request is pending. The title is set only for the three listed content types; any
        /// other type keeps the previous title.
        /// </summary>
        public void WatchCourseDetailInfo(SchoolCourseInfo info)
        {
            _detailsViewModel.Reset();

            ShowCourseDetailLoadStateLayout(LoadState.Loading);
            switch (info.CourseContentType)
            {
                case DradarelCourseContentType.Dradarel:
                    DetailTitleTextBlock.Text = "微课详情";
                    break;
                case DradarelCourseContentType.Video:
                    DetailTitleTextBlock.Text = "视频详情";
                    break;
                case DradarelCourseContentType.Homework:
                    DetailTitleTextBlock.Text = "作业单详情";
                    break;
            }

            _detailsViewModel.Id = info.Id;
            _detailsViewModel.ResourceType = ResourceType.Course;
            // Picks the homework or micro-course info block now, before the detail arrives, based
            // on the content type passed in.
            ShowInfoLayout(info.CourseContentType);
            _delayTimer.Start();
        }

        /// <summary>
        /// Starts in the course loading layout, because both layouts share one waiting indicator.
        /// GetPlanDesignDetail_NotifyResult switches to the resource grid later.
        /// </summary>
        public void WatchPlanDetailInfo(LearnPlanInfo info)
        {
            _detailsViewModel.Reset();

            ShowCourseDetailLoadStateLayout(LoadState.Loading);
            DetailTitleTextBlock.Text = "资源详情";
            _detailsViewModel.Id = info.Id;
            _detailsViewModel.ResourceType = ResourceType.Plan;
            _delayTimer.Start();
        }

        /// <summary>
        /// Same as WatchPlanDetailInfo except that ResourceType is Design, which changes both the
        /// detail request type and the delete type code.
        /// </summary>
        public void WatchDesignDetailInfo(LearnPlanInfo info)
        {
            _detailsViewModel.Reset();

            ShowCourseDetailLoadStateLayout(LoadState.Loading);
            DetailTitleTextBlock.Text = "资源详情";
            _detailsViewModel.Id = info.Id;
            _detailsViewModel.ResourceType = ResourceType.Design;
            _delayTimer.Start();
        }

        /// <summary>
        /// Homework shows the worksheet block, and every other content type shows the micro-course
        /// block.
        /// </summary>
        private void ShowInfoLayout(DradarelCourseContentType type)
        {
            if (type == DradarelCourseContentType.Homework)
            {
                DradarelCourseInfoBorder.Visibility = Visibility.Collapsed;
                WorksheetCourseInfoBorder.Visibility = Visibility.Visible;
            }
            else
            {
                DradarelCourseInfoBorder.Visibility = Visibility.Visible;
                WorksheetCourseInfoBorder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Lets the host push a new related-info count into the view model. OnRelevantInfo reads
        /// this count the next time it builds a request.
        /// </summary>
        public void UpdateRelatedInfoCount(int count)
        {
            _detailsViewModel.RelatedInfoCount = count;
        }


    }
}
