/*
 * Shows one course's details to a student in a class by running a chain of server commands. Config
 * resets both view models and starts a delay timer. The tick posts a watch log, and that reply,
 * whether it succeeded or failed, requests the course details. The details reply requests the
 * comment status. That reply either fetches the question list (Normal, Trial and Shiyong classes)
 * or skips it, and both paths end by downloading ext info that fills the related-content list.
 * Rating, rating-view and question overlays are added to the shared view manager on demand and are
 * removed, with their handlers detached, when they complete; play requests and answer counts leave
 * through events.
 */
using VeldaRel.Bridger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ResourceDownload;
using VeldaRel.ViewModel.Other;
using Telerik.Windows.Controls;

namespace VeldaRel.Views.Student.MyClass
{
    /// <summary>
    /// 科目课程详情</summary>
    public partial class SubjectCourseDetailControl
    {
        #region variable

        /// <summary>
        /// 班级id</summary>
        private int _classId;

        /// <summary>
        /// 是否是新课</summary>
        private bool _isNewCourse;

        /// <summary>
        /// 课程详情数据绑定viewmodel</summary>
        private readonly SubjectCourseDetailViewModel _detailsViewModel = new SubjectCourseDetailViewModel();

        /// <summary>
        /// 关联应用数据绑定viewmodel</summary>
        private readonly RelevantInfoListViewModel _relevantInfoViewModel = new RelevantInfoListViewModel();

        /// <summary>
        /// 延迟刷新数据定时器</summary>
        private readonly VeldaRel.Common.Other.DelayTimer _delayTimer =
            new VeldaRel.Common.Other.DelayTimer(VeldaRel.Common.Const.SiteConst.SelectInterval);

        /// <summary>
        /// 是否已加载扩展信息</summary>
        private bool _loadedExtInfo;

        /// <summary>
        /// 课程评价控件</summary>
        private Common.Evaluation.WatchEvaluationControl _evaluationControl;

        /// <summary>
        /// 提交课程评价控件</summary>
        private Common.Evaluation.SubmitEvaluationControl _submitEvaluationControl;

        /// <summary>
        /// 回答/查看课程测验题</summary>
        private AnswerOrWatchQuestionControl _answerQuestionControl;

        #endregion

        #region create and init

        /// <summary>
        /// 初始化：用于XAML
        /// </summary>
        public SubjectCourseDetailControl()
        {
            // The timer handler below is subscribed once here, so repeated Config calls reuse the
            // same subscription.
            InitializeComponent();
            DetailGrid.DataContext = _detailsViewModel;
            InfolistBox.DataContext = _relevantInfoViewModel;
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        /// <summary>
        /// 延迟执行（添加观看日志）
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            // Runs on the tick rather than in Config, so the log, and everything chained after it,
            // starts one SelectInterval after configuration.
            PostAddStudentWatchLogCommand(_classId, _detailsViewModel.CourseId, _detailsViewModel.Guid,
                _detailsViewModel.CourseContentType);
            return true;
        }

        /// <summary>
        /// 配置数据
        /// </summary>
        /// <param name="classId">班级id</param>
        /// <param name="info">课程信息</param>
        public void Config(int classId, SubjectCoursesInfos info)
        {
            // Cleared so ext info belonging to a previous course doesn't block loading for this
            // one.
            _loadedExtInfo = false;
            _classId = classId;
            _isNewCourse = info.IsNewCourse;

            // The details grid stays collapsed until the comment-status reply marks the load
            // Complete.
            ShowCourseDetailLoadStateLayout(LoadState.Loading);

            // Reset comes before SetSubjectCoursesInfos so no value from the previous course
            // survives; the tick and the details reply read CourseId and Guid from here.
            _detailsViewModel.Reset();
            _detailsViewModel.SetSubjectCoursesInfos(info);
            _relevantInfoViewModel.Reset();

            // 发布一个指令开始加载
            _delayTimer.Start();
        }
        #endregion

        #region play

        /// <summary>
        /// 播放课程
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件数据</param>
        private void Detail_OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // Built from the loaded view model. Answered is true once any question has an answer,
            // e.g. AnsweredQuestionCount 1 gives true and 0 gives false.
            var info = new Common.Play.CoursePlayInfo
            {
                PlayType = Common.Play.PlayType.Resource,
                ContentType = _detailsViewModel.CourseContentType,
                Name = _detailsViewModel.Name,
                Course = null,
                ClassId = _classId,
                CourseId = _detailsViewModel.CourseId,
                Guid = _detailsViewModel.Guid,
                IsNewCourse = _isNewCourse,
                IsRelatedCourse = false,
                NeedWatchLog = true,
                NeedComment = true,
                ShowQuestions = true,
                QuestionCount = _detailsViewModel.QuestionCount,
                Answered = _detailsViewModel.AnsweredQuestionCount > 0
            };
            OnPlayCourse(info);
        }

        /// <summary>
        /// 播放课程
        /// </summary>
        /// <param name="info">课程信息</param>
        public event Common.Play.PlayCourseEventHandle PlayCourse;

        protected virtual void OnPlayCourse(Common.Play.CoursePlayInfo info)
        {
            // With no subscriber the play request is dropped.
            PlayCourse?.Invoke(info);
        }
        #endregion

        #region watch evaluation

        /// <summary>
        /// 显示课程评价控件
        /// </summary>
        private void ShowWatchEvaluationControl()
        {
            // Created and added to the view manager only when absent; a second call while it is
            // shown reuses the same control.
            if (_evaluationControl == null)
            {
                _evaluationControl = Container.ViewManager.Instance().Add<Common.Evaluation.WatchEvaluationControl>();
                _evaluationControl.Complete += WatchEvaluationControl_Complete;
            }
        }

        /// <summary>
        /// 隐藏课程评价控件
        /// </summary>
        private void HideWatchEvaluationControl()
        {
            if (_evaluationControl != null)
            {
                // Removed and unsubscribed before the field is nulled, so the discarded control no
                // longer calls back here and the next Show builds a new one.
                Container.ViewManager.Instance().Remove(_evaluationControl);
                _evaluationControl.Complete -= WatchEvaluationControl_Complete;
                _evaluationControl = null;
            }
        }

        /// <summary>
        /// 课程评价控件退出事件
        /// </summary>
        private void WatchEvaluationControl_Complete()
        {
            HideWatchEvaluationControl();
        }

        /// <summary>
        /// 我要打分
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件数据</param>
        private void OnMarkRating(object sender, RoutedEventArgs e)
        {
            // Submitting is offered only for an uncommented Video or Homework course; every other
            // case, including a course already commented, opens the watch-evaluation view.
            if (!_detailsViewModel.IsComment
                && (_detailsViewModel.CourseContentType == Bridger.Course.DradarelCourseContentType.Video
                    || _detailsViewModel.CourseContentType == Bridger.Course.DradarelCourseContentType.Homework))
            {
                ShowSubmitEvaluationControl();
                // Show runs first, so the field is non-null when Config is called on it.
                _submitEvaluationControl.Config(_detailsViewModel.Mode,
                    _detailsViewModel.CourseId,
                    _classId);
            }
            else
            {
                ShowWatchEvaluationControl();
                _evaluationControl.Config(_detailsViewModel.CourseId, _classId);
            }
        }

        /// <summary>
        /// 显示提交课程评价控件
        /// </summary>
        private void ShowSubmitEvaluationControl()
        {
            if (_submitEvaluationControl == null)
            {
                _submitEvaluationControl =
                    Container.ViewManager.Instance().Add<Common.Evaluation.SubmitEvaluationControl>();
                _submitEvaluationControl.EvaluateChanged += _submitEvaluationControl_OnEvaluateChanged;
                _submitEvaluationControl.Complete += _submitEvaluationControl_Complete;
            }
        }

        /// <summary>
        /// 隐藏提交课程评价控件
        /// </summary>
        private void HideSubmitEvaluationControl()
        {
            if (_submitEvaluationControl != null)
            {
                Container.ViewManager.Instance().Remove(_submitEvaluationControl);
                _submitEvaluationControl.EvaluateChanged -= _submitEvaluationControl_OnEvaluateChanged;
                _submitEvaluationControl.Complete -= _submitEvaluationControl_Complete;
                _submitEvaluationControl = null;
            }
        }

        /// <summary>
        /// 课程提交评价事件
        /// </summary>
        /// <param name="score">评分</param>
        private void _submitEvaluationControl_OnEvaluateChanged(double score)
        {
            // Marking IsComment true means the next OnMarkRating click opens the watch view
            // instead of the submit view.
            _detailsViewModel.RatingScore = score;
            _detailsViewModel.IsComment = true;
        }

        /// <summary>
        /// 课程提交评价退出事件
        /// </summary>
        private void _submitEvaluationControl_Complete()
        {
            HideSubmitEvaluationControl();
        }
        #endregion

        #region watch relevant

        /// <summary>
        /// 查看关联内容
        /// </summary>
        public event Action<string, long, string> WatchRelevant;

        protected virtual void OnWatchRelevant(string guid, long version, string file)
        {
            // Null-conditional raise: with no subscriber nothing happens.
            WatchRelevant?.Invoke(guid, version, file);
        }

        #endregion

        #region questions

        /// <summary>
        /// 显示/回答问题
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件数据</param>
        private void OnAnswerQuestion(object sender, RoutedEventArgs e)
        {
            // Zero questions gives a toast instead of opening an empty question view.
            if (_detailsViewModel.QuestionCount == 0)
            {
                ToastMessage("当前没有测验题");
                return;
            }

            // Index 0 opens the list at its first question.
            OnAnswerQuestion(_classId, _detailsViewModel.CourseId, _detailsViewModel.Items, 0,
                _detailsViewModel.CanAnswer);
        }

        /// <summary>
        /// 题目列表项点击事件
        /// </summary>
        /// <param name="sender">事件发起者</param>
        private void PullListBox_OnClickItem(ListBoxItem sender)
        {
            // The clicked item's own Index opens the shared list at that question; a null Content
            // returns without opening anything.
            var item = (TestAnswerInfos) sender.Content;
            if (item == null) return;
            OnAnswerQuestion(_classId, _detailsViewModel.CourseId, _detailsViewModel.Items, item.Index,
                _detailsViewModel.CanAnswer);
        }

        /// <summary>
        /// 回答问题
        /// </summary>
        protected virtual void OnAnswerQuestion(int classId, int courseId, IList<TestAnswerInfos> list, int index,
            bool canAnswer)
        {
            // The overlay is shown before Config, and a still-open instance is simply reconfigured
            // with the new parameters.
            ShowAnswerQuestionControl();
            _answerQuestionControl.Config(new AnswerQuestionParam(classId, courseId, list, index, canAnswer));
        }

        /// <summary>
        /// 显示回答/查看题目控件
        /// </summary>
        private void ShowAnswerQuestionControl()
        {
            if (_answerQuestionControl == null)
            {
                // Complete hides the overlay and SubmitQuestionEnd routes new answer counts
                // through UpdateQuestion.
                _answerQuestionControl = Container.ViewManager.Instance().Add<AnswerOrWatchQuestionControl>();
                _answerQuestionControl.Complete += AnswerQuestionControl_OnGoBack;
                _answerQuestionControl.SubmitQuestionEnd += AnswerQuestionControl_OnSubmitQuestionEnd;
                _answerQuestionControl.SetInClassBindingEvent();
            }
        }

        /// <summary>
        /// 隐藏回答/查看题目控件
        /// </summary>
        private void HideAnswerQuestionControl()
        {
            // Handlers are detached before nulling, so a removed overlay can't call back into this
            // control.
            if (_answerQuestionControl != null)
            {
                Container.ViewManager.Instance().Remove(_answerQuestionControl);
                _answerQuestionControl.Complete -= AnswerQuestionControl_OnGoBack;
                _answerQuestionControl.SubmitQuestionEnd -= AnswerQuestionControl_OnSubmitQuestionEnd;
                _answerQuestionControl = null;
            }
        }

        /// <summary>
        /// 退出回答/查看题目页面
        /// </summary>
        private void AnswerQuestionControl_OnGoBack()
        {
            HideAnswerQuestionControl();
        }

        /// <summary>
        /// 问题回复后通知
        /// </summary> 
        /// <param name="courseId">课程id</param>
        /// <param name="answerCount">已回答问题的数量</param>
        private void AnswerQuestionControl_OnSubmitQuestionEnd(int courseId, int answerCount)
        {
            // Forwards to the public path so overlay submissions and outside callers update the
            // same way.
            UpdateQuestion(courseId, answerCount);
        }

        /// <summary>
        /// 更新问题回复情况
        /// </summary>
        /// <param name="courseId">课程id</param>
        /// <param name="answerCount">已回答问题的数量</param>
        public void UpdateQuestion(int courseId, int answerCount)
        {
            // Listeners learn the new count first, then the question list is fetched again so
            // answer states in this view refresh.
            OnUpdateQuestionCount(courseId, answerCount);
            PostNewAnswerListCommand(_classId, _detailsViewModel.CourseId);
        }

        /// <summary>
        /// 更新是否有课程评价
        /// </summary> 
        /// <param name="courseId">课程id</param>
        /// <param name="isMarkComment">是否有评价</param>
        public void UpdateComment(int courseId, bool isMarkComment)
        {
            // Notices for another course are ignored, and false never clears an existing
            // IsComment.
            if (isMarkComment && _detailsViewModel.CourseId == courseId)
            {
                _detailsViewModel.IsComment = true;
            }
        }

        /// <summary>
        /// 更新已回答问题的数量
        /// </summary> 
        /// <param name="courseId">课程id</param>
        /// <param name="answerCount">已回答问题的数量</param>
        public event Action<int, int> UpdateQuestionCount;

        protected virtual void OnUpdateQuestionCount(int courseId, int answerCount)
        {
            UpdateQuestionCount?.Invoke(courseId, answerCount);
        }

        #endregion

        #region load course detail

        /// <summary>
        /// 发布一个指令加载课程详情
        /// </summary>
        private void OnTryLoadCourseDetail()
        {
            // Shows the loading state before posting, so a retry hides the stale details while
            // waiting.
            ShowCourseDetailLoadStateLayout(LoadState.Loading);
            PostNewCourseDetailsCommand(_detailsViewModel.CourseId);
        }

        /// <summary>
        /// 学生查看班级---查询课程详细（部分）
        /// </summary>  
        private void PostNewCourseDetailsCommand(int courseId)
        {
            // StudentId comes from the signed-in user's config; the course id goes in UriParam,
            // and the reply handler reads it back from there.
            var cmd = new CommandOfCourseDetailsOfMyClassInStudent
            {
                UriParam =
                    new CourseDetailsOfStudentParam
                    {
                        StudentId = VeldaRel.Common.Config.UserConfigInfos.Instance().Id,
                        CourseId = courseId
                    }
            };
            // Each call builds a new command and subscribes the handler to that command only.
            cmd.NotifyResult += CourseDetails_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 查看班级下课程详情响应命令
        /// </summary>
        /// <param name="cmd">业务指令</param>        
        private void CourseDetails_NotifyResult(Command cmd)
        {
            // A reply for a course other than the one now shown is ignored.
            if (((CourseDetailsOfStudentParam) cmd.UriParam).CourseId != _detailsViewModel.CourseId) return;

            // Failure shows the Repeat state and a toast, and stops the chain before comments
            // load.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ShowCourseDetailLoadStateLayout(LoadState.Repeat);
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            var model = (ClassCourseDetailOfStudentModel) cmd.Model;
            _detailsViewModel.SetClassCourseDetailOfStudentModel(model);
            var param = (CourseDetailsOfStudentParam) cmd.UriParam;
            // CourseId is written back from the request after the model is applied, so it stays
            // the requested id whatever the model holds.
            _detailsViewModel.CourseId = param.CourseId;
            // Next link in the chain: the comment status is requested for the same course and
            // class.
            PostNewGetCourseCommentInfoCommand(_detailsViewModel.CourseId, _classId);
        }

        /// <summary>
        /// 学生端课程评论列表
        /// </summary>        
        private void PostNewGetCourseCommentInfoCommand(int courseId, int classId)
        {
            var cmd = new CommandOfGetCourseCommented
            {
                DeliveryParam =
                    new CourseCommentInfoParams
                    {
                        AccountId = VeldaRel.Common.Config.UserConfigInfos.Instance().Id,
                        CourseId = courseId,
                        TypeCode = 2,
                        ClassId = classId
                    }
            };
            cmd.NotifyResult += GetCourseCommentInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 响应关于课程评论的命令
        /// </summary>
        /// <param name="cmd">业务指令</param>        
        private void GetCourseCommentInfo_NotifyResult(Command cmd)
        {
            // Failure returns the details region to Repeat even though the details themselves
            // arrived.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowCourseDetailLoadStateLayout(LoadState.Repeat);
                return;
            }

            // The details grid becomes visible only now, after both the details and the comment
            // status have arrived.
            ShowCourseDetailLoadStateLayout(LoadState.Complete);
            var model = (CourseCommentStatusModel) cmd.Model;
            _detailsViewModel.SetCourseCommentStatusModel(model);

            // Questions show Loading first; only Normal, Trial and Shiyong classes fetch them,
            // while other types mark them Complete without a request and go straight to ext info.
            ShowQuestionLoadStateLayout(LoadState.Loading);
            if (_detailsViewModel.ClassType == ClassTypeCode.Normal ||
                _detailsViewModel.ClassType == ClassTypeCode.Trial ||
                _detailsViewModel.ClassType == ClassTypeCode.Shiyong)
            {
                PostNewAnswerListCommand(_classId, _detailsViewModel.CourseId);
            }
            else
            {
                ShowQuestionLoadStateLayout(LoadState.Complete);
                ShowExtInfo(_detailsViewModel.ExtGuid, _detailsViewModel.ExtVersion, _detailsViewModel.ExtFile);
            }
        }

        #endregion

        #region load question list

        /// <summary>
        /// 发布一个指令加载题目列表
        /// </summary>
        private void OnTryLoadQuestionList()
        {
            // Retry path for the question list, mirroring the details retry.
            ShowQuestionLoadStateLayout(LoadState.Loading);
            PostNewAnswerListCommand(_classId, _detailsViewModel.CourseId);
        }

        /// <summary>
        /// 学生查看班级---获取自测题列表
        /// </summary>  
        private void PostNewAnswerListCommand(int classId, int courseId)
        {
            // PageIndex 1 with PageSize int.MaxValue asks for every question in a single page.
            var cmd = new CommandOfCourseDetailsIsListInfoOfMyClassInStudent
            {
                DeliveryParam =
                    new AnswerParams
                    {
                        StudentId = VeldaRel.Common.Config.UserConfigInfos.Instance().Id,
                        ClassId = classId,
                        CousreId = courseId,
                        PageIndex = 1,
                        PageSize = int.MaxValue
                    }
            };
            cmd.NotifyResult += ListInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 查看班级下课程自习题响应命令
        /// </summary>
        /// <param name="cmd">业务指令</param>
        private void ListInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Failure shows Repeat for the questions only; the details region is unaffected
                // and ext info isn't loaded.
                ShowQuestionLoadStateLayout(LoadState.Repeat);
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            ShowQuestionLoadStateLayout(LoadState.Complete);
            // The result is a paged list; only its Items are used.
            IList<AnswerListModel> models = ((PagedList<AnswerListModel>) cmd.Model).Items;
            // ResetQuestions before Add, so a refetch after answering replaces the list instead of
            // appending to it.
            _detailsViewModel.ResetQuestions();
            _detailsViewModel.Add(models);

            // 将滚动条移动到顶部，避免出现题目刷新看不到问题列表（题目可能会比较多）
            if (QuestionListBox.Items.Count > 0)
            {
                QuestionListBox.ScrollIntoView(QuestionListBox.Items[0]);
            }

            // Ext info loads only after the question step, here and in the branch that skips
            // questions.
            ShowExtInfo(_detailsViewModel.ExtGuid, _detailsViewModel.ExtVersion, _detailsViewModel.ExtFile);
        }
        #endregion

        #region load layout

        /// <summary>
        /// 显示课程详情界面
        /// </summary>
        /// <param name="visible">显示/隐藏</param>
        private void ShowCourseDetailGrid(bool visible)
        {
            // Collapsed rather than hidden, so the grid takes no layout space while loading.
            CourseDetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 显示问题列表界面
        /// </summary>
        /// <param name="visible">显示/隐藏</param>
        private void ShowQuestionListGrid(bool visible)
        {
            QuestionListBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }


        /// <summary>
        /// 显示课程详情的加载状态
        /// </summary>     
        /// <param name="state">加载状态</param>      
        private void ShowCourseDetailLoadStateLayout(LoadState state)
        {
            // Only Complete shows the content; Loading and Repeat collapse it and leave the
            // waiting control to show the state.
            ShowCourseDetailGrid(state == LoadState.Complete);
            CourseDetailLoadWaiting.State = state;
        }

        /// <summary>
        /// 显示问题列表的加载状态
        /// </summary>     
        /// <param name="state">加载状态</param>      
        private void ShowQuestionLoadStateLayout(LoadState state)
        {
            ShowQuestionListGrid(state == LoadState.Complete);
            QuestionListLoadWaiting.State = state;
        }

        #endregion

        #region add watch log

        /// <summary>
        /// 发布一个指令添加观看日志
        /// </summary>
        private void PostAddStudentWatchLogCommand(int classId, int courseId, string guid,
            Bridger.Course.DradarelCourseContentType type)
        {
            // Video is logged by Guid; every other content type is logged by CourseId.
            if (type == Bridger.Course.DradarelCourseContentType.Video)
            {
                var cmd = new CommandOfAddWatchLogByGuid
                {
                    UriParam = new StudentVedioCourseWatchLogParam
                    {
                        ClassId = classId,
                        Guid = guid,
                        StudentId = VeldaRel.Common.Config.UserConfigInfos.Instance().Id
                    }
                };

                // Both branches share one reply handler, which then loads the details.
                cmd.NotifyResult += AddWatchLog_NotifyResult;
                BusinessCommandManager.Start(cmd);
            }
            else
            {
                var cmd = new CommandOfAddWatchLog
                {
                    UriParam = new StudentCourseWatchLogParam
                    {
                        ClassId = classId,
                        CourseId = courseId,
                        StudentId = VeldaRel.Common.Config.UserConfigInfos.Instance().Id
                    }
                };

                cmd.NotifyResult += AddWatchLog_NotifyResult;
                BusinessCommandManager.Start(cmd);
            }
        }

        /// <summary>
        /// 添加观看日志响应命令
        /// </summary>
        /// <param name="cmd">业务指令</param>
        private void AddWatchLog_NotifyResult(Command cmd)
        {
            // Runs on success and on failure alike, so a failed log still loads the details.
            PostNewCourseDetailsCommand(_detailsViewModel.CourseId);
        }
        #endregion

        #region toast

        /// <summary>
        /// 气泡式提示
        /// </summary>
        /// <param name="message">提示信息</param>
        private void ToastMessage(string message)
        {
            // Every toast from this control uses the same centered placement and the same 2000
            // duration argument.
            VeldaRel.Common.Other.Toaster.Toast(message, null, false, 0, 0,
                System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        #endregion

        #region mousewheel scrollviewer

        /// <summary>
        /// 鼠标滑到scrollviewer事件
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件数据</param>
        private void ContentScrollViewer_OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Subtracting Delta turns wheel-down (negative Delta) into a larger offset, e.g.
            // offset 300 and Delta -120 give 420.
            var offset = ContentScrollViewer.VerticalOffset;
            ContentScrollViewer.ScrollToVerticalOffset(offset - e.Delta);
        }
        #endregion

        #region play related info

        /// <summary>
        /// 播放按钮触屏按下
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件数据</param>
        private void PlayButton_StylusDown(object sender, System.Windows.Input.StylusDownEventArgs e)
        {
            // Marking stylus down handled keeps the touch from reaching handlers further along the
            // route.
            e.Handled = true;
        }

        /// <summary>
        /// 播放关联课程
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件数据</param>
        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // Tag carries the bound RelevantInfoItem; a missing Tag, or one of another type, gives
            // null and the method returns.
            var relevantInfo = ((Button) sender).Tag as RelevantInfoItem;
            if (relevantInfo == null) return;

            // An item with no location can't be played, so a toast is shown instead.
            if (relevantInfo.LocationType == DradarelCourseLocationType.DradarelCourseLocationTypeNone)
            {
                ToastMessage("未知的关联课件类型");
                return;
            }
            // A related course is played outside the class (ClassId 0) and writes no watch log.
            var info = new Common.Play.CoursePlayInfo
            {
                ContentType = relevantInfo.CourseContentType,
                Name = relevantInfo.Name,
                Course = null,
                ClassId = 0,
                CourseId = relevantInfo.Id,
                IsNewCourse = false,
                IsRelatedCourse = true,
                NeedWatchLog = false
            };

            // Cloud items play by Guid and school-library items play as Resource with an empty
            // Guid; any other location leaves PlayType and Guid at their defaults.
            if (relevantInfo.LocationType == DradarelCourseLocationType.DradarelCourseLocationTypeCloud)
            {
                info.PlayType = Common.Play.PlayType.Cloud;
                info.Guid = relevantInfo.Guid;
            }
            else if (relevantInfo.LocationType == DradarelCourseLocationType.DradarelCourseLocationTypeSchoolLibrary)
            {
                info.PlayType = Common.Play.PlayType.Resource;
                info.Guid = string.Empty;
            }
            OnPlayCourse(info);
        }
        #endregion

        #region open related website

        /// <summary>
        /// 打开关联网址
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件数据</param>
        private void OnOpenWebSite(object sender, RoutedEventArgs e)
        {
            var relevantInfo = ((Button) sender).Tag as RelevantInfoItem;
            if (relevantInfo == null) return;

            // The item's Content is handed to the browser helper as the link to open.
            VeldaRel.Common.Other.Browser.OpenLink(relevantInfo.Content);
        }
        #endregion

        #region download attatchment

        /// <summary>
        /// 下载关联文件
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件数据</param>
        private void OnDownloadAttatchment(object sender, RoutedEventArgs e)
        {
            var relevantInfo = ((Button) sender).Tag as RelevantInfoItem;
            if (relevantInfo == null) return;

            // The suggested file name joins Name and ExtName with nothing added between them.
            string path =
                VeldaRel.Common.Other.FileFilterDialog.ExportAttatchmentFile(relevantInfo.Name + relevantInfo.ExtName, "保存",
                    "所有文件|*.*");

            // A blank path means the dialog was dismissed, so nothing is downloaded.
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            // The requester gets the chosen path and the item's Md5; its completion isn't observed
            // here.
            var requester = new AttatchmentDownloadRequester(path, relevantInfo.Md5);
            requester.Start();
        }
        #endregion


        #region download ext related info

        /// <summary>
        /// 加载扩展信息
        /// </summary>
        /// <param name="guid">wkt课程guid</param>
        /// <param name="version">wkt课程版本</param>
        /// <param name="file">wkt课程关联的扩展文件</param>
        private void ShowExtInfo(string guid, long version, string file)
        {
            try
            {
                // Nothing is fetched when there is no ext file name or the course has zero related
                // items; the check reads the view model rather than the file argument, and both
                // callers pass the same values.
                if (string.IsNullOrWhiteSpace(_detailsViewModel.ExtFile)
                    || _detailsViewModel.RelatedInfoCount == 0)
                {
                    return;
                }

                if (_loadedExtInfo)
                {
                    return;
                }

                StartDownloadExtInfo(guid, version, file);
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so the reply handler that called this
                // still finishes.
                Log.LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// 开始下载扩展信息
        /// </summary>
        /// <param name="guid">wkt课程guid</param>
        /// <param name="version">wkt课程版本</param>
        /// <param name="file">wkt课程关联的扩展文件</param>
        private void StartDownloadExtInfo(string guid, long version, string file)
        {
            // The long version is cast to int for the task, and the shared downloader instance
            // runs it.
            var extInfoDownloadTask = new Bridger.Download.FcExtInfoDownloadTask(guid, (int) version, file,
                Bridger.Download.DradarelDownloader.Instance());
            // Each call creates a new task with its own completion subscription.
            extInfoDownloadTask.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
            extInfoDownloadTask.Start();
        }

        /// <summary>
        /// 下载任务完成通知
        /// </summary>
        /// <param name="task">下载任务</param>
        private void _dradarelDownloader_DownloadCompleted(Bridger.Download.DradarelDownloadTask task, bool suc,
            string errorDescription)
        {
            // A failed download shows the error text in a toast and leaves the related list empty.
            if (!suc)
            {
                ToastMessage(("关联内容下载失败。\r\n" + errorDescription));
                return;
            }

            // Looked up by the view model's current ExtGuid, not by the task, so the result
            // matches whichever course is shown now; no entry means the list stays as it is.
            DradarelCourseExtInfo info = DradarelCourseExtInfoManager.Instance().Find(_detailsViewModel.ExtGuid);
            if (info == null) return;

            SetExtInfo(info);
        }

        /// <summary>
        /// 显示扩展信息
        /// </summary>
        /// <param name="info">扩展信息</param>
        private void SetExtInfo(DradarelCourseExtInfo info)
        {
            // Reset first, so items from an earlier course don't stay in the list, then the list
            // is filled from this info for the student view.
            _relevantInfoViewModel.Reset();
            _relevantInfoViewModel.SetIsLocal(false);
            _relevantInfoViewModel.SetCourseUserType(Bridger.Common.DradarelClientType.Student);
            _relevantInfoViewModel.Add(info);
        }
        #endregion
    }
}
