/*
 * Implements a panel for rating a course and browsing its rating comments. Config stores the
 * course and class ids and the config info, switches the panel between entry and view-only
 * layouts, then requests the course's rating summary. When the summary arrives, the averages are
 * shown, the comment mode is replaced with the server's value, and the first page of the comment
 * list is loaded. Submitting validates the score and text, sends an add command, raises
 * RatingChanged with the returned score, and reloads the summary and list. The viewer's refresh
 * and load-more actions and the tab handlers page through the list using _sortType and
 * _clientType, which Config sets first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.ViewModel;
using System.Collections.Generic;
using VeldaRel.Business.Model;
using  VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using System;
using VeldaRel.Component.IncrementalViewer;
using Telerik.Windows.Controls;
using VeldaRel.Views.Common.Evaluation;
using VeldaRel.Views.Common.Notice;

namespace VeldaRel.Pages.Common
{
    public partial class MakeRatingAndCommentViewer
    {
        /// <summary>
        /// Course id sent with every command. Set only by Config, so no command should be started
        /// before Config runs.
        /// </summary>
        private int _courseId;        
        /// <summary>
        /// Class id, sent as ClassId in the summary request and as SourceCode when adding a rating.
        /// The list request does not use it.
        /// </summary>
        private int _classId;
        /// <summary>
        /// Dereferenced by the submit, summary and list handlers, so it must be set by Config
        /// first. Its Mode is overwritten from the server each time the summary loads, and the
        /// Required check and the list's comment-open flag read that server value.
        /// </summary>
        private CommentConfigInfo _configInfo;
        /// <summary>
        /// Sent as ClintType with every list page request.
        /// </summary>
        private int _clientType; // 客户端类型，1：老师端，2：学生端

        /// <summary>
        /// Bound as the list viewer's DataContext in the constructor. Its PageIndex and OnePageSize
        /// drive the page numbers used by load-more.
        /// </summary>
        private readonly RatingCommentListVideModel _listModel = new RatingCommentListVideModel();
        /// <summary>
        /// Sent as TypeCode in list requests. Config forces Student for student clients, whose tab
        /// row is hidden, and All otherwise.
        /// </summary>
        private CommentSourceType _sortType = CommentSourceType.All; // 默认全员

        public MakeRatingAndCommentViewer()
        {
            InitializeComponent();

            this.RatingIncrementalViewer.DataContext = this._listModel;
        }

        /// <summary>
        /// With info.IsComment true the panel is view-only: the entry grid and OK button are hidden
        /// and the score cannot be changed. The score is reset to 0 so a previous value is never
        /// resubmitted. Forbid mode hides the comment border, and the closing summary request is
        /// what later triggers the list load.
        /// </summary>
        public void Config(CommentConfigInfo info,int courseId, int classId)
        {
            this._configInfo = info;
            this._courseId = courseId;
            this._classId = classId;
            this.ScoreRating.Value = 0;
            this.ContentGrid.Visibility = info.IsComment ? Visibility.Collapsed : Visibility.Visible;
            this.TitleTextBlock.Text = info.IsComment ? "查看评价" : "评价";
            this.TabGrid.Visibility = info.IsStudent ? Visibility.Collapsed : Visibility.Visible;
            this._sortType = info.IsStudent ? CommentSourceType.Student : CommentSourceType.All;
            this._clientType = info.IsStudent ? (int)DradarelClientType.Student : (int)DradarelClientType.Teacher;
            this.OkButton.Visibility = info.IsComment ? Visibility.Collapsed : Visibility.Visible;
            this.ScoreRating.IsEnabled = !info.IsComment;
            this.CommentBorder.Visibility = info.Mode == CommentMode.Forbid ? Visibility.Collapsed : Visibility.Visible;

            PostNewGetCourseCommentInfoCommand(courseId,classId);
        }

        #region 评价和评论
        private void CommentTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // For example, a limit of 200 with 205 characters typed gives -5, which turns both the
            // text and the counter red. At exactly 200 the remaining count is 0 and they stay
            // gray.
            var remaining = SiteConst.MaxContentTextCount - this.CommentTextBox.Text.Length;

            this.CommentRemainingTextBlock.Text = "还能输入" + remaining + "字";

            if (remaining >= 0)
            {
                this.CommentTextBox.Foreground = new SolidColorBrush(new Color {A = 255, R = 99, G = 99, B = 99});
                this.CommentRemainingTextBlock.Foreground = new SolidColorBrush(new Color {A = 255, R = 99, G = 99, B = 99});
            }
            else
            {
                this.CommentTextBox.Foreground = new SolidColorBrush(Colors.Red);
                this.CommentRemainingTextBlock.Foreground = new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// 点击确定提交评价
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            SendRating();
        }

        /// <summary>
        /// Reads the score, checks the comment and length rules, and only then sends the add
        /// command. Any failed check shows a toast and sends nothing.
        /// </summary>
        private void SendRating()
        {
            var rating = 0;
            if (this.ScoreRating.Value.HasValue)
            {
                // The cast drops the fraction, so a value such as 0.5 becomes 0 and is rejected as
                // no score.
                rating = (int) this.ScoreRating.Value.Value;
            }

            if (rating <= 0)
            {
                ToastMessage("请您先评分。");
            }
            else
            {
                // Only Required mode demands text, and whitespace-only text counts as empty. In
                // other modes an empty comment is sent as an empty string.
                if (this._configInfo.Mode == CommentMode.Required)
                {
                    var content = this.CommentTextBox.Text;
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        ToastMessage("请您填写评论。");
                        return;
                    }
                }
                // The length check uses SiteConst.MaxNoticeLength on the untrimmed text, and the
                // text is trimmed only when it is sent.
                if (SiteConst.MaxNoticeLength - this.CommentTextBox.Text.Length < 0)
                {
                    ToastMessage("内容字数超出范围。");
                }else
                    PostNewAddRatingCommand(CommentTextBox.Text.Trim(),this._courseId,rating,_classId);
            }
        }

        private void PostNewAddRatingCommand(string content, int courseId, int score, int classId)
        {
            // TypeCode marks whether the author is a student or a teacher, and SourceCode carries
            // the class id. The result arrives through AddRating_NotifyResult.
            var cmd = new CommandOfAddRatingComment()
            {
                DeliveryParam = new AddRatingCommentParams()
                {
                    Content = content,
                    AccountId = UserConfigInfos.Instance().Id,
                    CourseId = courseId,
                    Score = score,
                    SourceCode = classId,
                    TypeCode = this._configInfo.IsStudent ? (int)DradarelClientType.Student : (int)DradarelClientType.Teacher
                }
            };
            cmd.NotifyResult += AddRating_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void AddRating_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Toaster.Toast(cmd.GetErrorMessage());
            }
            else
            {
                this.CommentTextBox.Text = string.Empty;
                // cmd.Model must be a boxed decimal, because unboxing to any other type throws. It
                // is then converted to double for RatingChanged listeners.
                var rating = (decimal) cmd.Model;
                this.OnRatingChanged((double) rating);

                // After a successful add the panel switches to the read-only layout and reloads
                // the summary, which in turn reloads the list from page 1.
                this.OkButton.Visibility = Visibility.Collapsed;
                _sortType = _configInfo.IsStudent ? CommentSourceType.Student : CommentSourceType.All;
                ContentGrid.Visibility = Visibility.Collapsed;
                TitleTextBlock.Text = "评价";
                PostNewGetCourseCommentInfoCommand(_courseId, _classId);
            }
        }

        /// <summary>
        /// 取消评价
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            OnComplete();
        }
        #endregion

        private void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.OnComplete();
        }

        private void UIElement_OnStylusUp(object sender, StylusEventArgs e)
        {
            this.OnComplete();
        }

        public event CompleteEventHandle Complete;

        /// <summary>
        /// Raised with no arguments. The local copy avoids a race with unsubscription, and nothing
        /// happens when there are no subscribers.
        /// </summary>
        protected virtual void OnComplete()
        {
            CompleteEventHandle handle = Complete;
            if (handle != null) handle();
        }

        private void IncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            // Refresh replaces the list with page 1, and Increase appends the next page. Any other
            // action is ignored.
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    this.RefreshRatingList();
                    break;
                case LoadAction.Increase:
                    this.IncreaseRatingList();
                    break;
            }
        }

        private void OnTryLoad()
        {
            // Restarts the full sequence from the summary request, so the averages and mode are
            // refreshed before the list is loaded again.
            PostNewGetCourseCommentInfoCommand(_courseId,_classId);
        }

        #region 评价列表

        /// <summary>
        /// 刷新
        /// </summary>
        private void RefreshRatingList()
        {
            PostNewLoadRatingCommentListCommand(HandleType.Refresh, this._courseId, 1, this._listModel.OnePageSize, this._sortType, this._clientType);
        }

        /// <summary>
        /// 加载更多
        /// </summary>
        private void IncreaseRatingList()
        {
            // For example, with PageIndex 2 this requests page 3 and keeps the current filter.
            PostNewLoadRatingCommentListCommand(HandleType.IncreaseLoad, this._courseId, this._listModel.PageIndex + 1, this._listModel.OnePageSize,this._sortType,this._clientType);
        }

        /// <summary>
        /// 首次加载评价列表
        /// </summary>
        private void LoadFirstRatingListData()
        {
            // Resets the viewer and shows the loading overlay, which hides the list and blocks
            // input. The FirstLoad type makes the handler clear the overlay afterwards.
            this.RatingIncrementalViewer.Reset();
            this.ShowLoadStateLayout(LoadState.Loading);
            this.PostNewLoadRatingCommentListCommand(HandleType.FirstLoad, this._courseId, 1, this._listModel.OnePageSize, this._sortType, this._clientType);
        }

        /// <summary>
        /// 发起加载评价列表命令
        /// </summary>
        private void PostNewLoadRatingCommentListCommand(HandleType type, int courseId, int pageIndex, int pageSize,CommentSourceType sortType, int clientType)
        {
            var cmd = new CommandOfLoadRatingCommentList
                           {
                               HandleType = type,
                               DeliveryParam = new LoadRatingCommentParams
                                                   {
                                                       CourseId = courseId,
                                                       PageIndex = pageIndex,
                                                       PageSize = pageSize,
                                                       TypeCode = (int)sortType,
                                                       ClintType = clientType,
                                                       AccountId = UserConfigInfos.Instance().Id
                                                   }
                           };
            cmd.NotifyResult += LoadRatingCommentList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 加载评价列表命令返回时调用
        /// </summary>
        /// <param name="cmd">返回的命令</param>
        private void LoadRatingCommentList_NotifyResult(Command cmd)
        {
            // The viewer is notified before any branch, whatever the outcome, so it can end its
            // pending refresh or load-more state.
            this.RatingIncrementalViewer.Notify(cmd.LoadResult);  //增量
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load shows the retry overlay. A failed refresh or load-more
                // just shows a toast and keeps the items already listed.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    this.ShowLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                IList<RatingCommentModel> items = ((PagedList<RatingCommentModel>)cmd.Model).Items;
                // Only Optional or Required counts as open, and any other mode, including Forbid,
                // passes false to Add.
                bool isCommentOpen = _configInfo.Mode == CommentMode.Optional || _configInfo.Mode == CommentMode.Required;
                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        {
                            this.ShowLoadStateLayout(LoadState.Complete);
                            this._listModel.Reset();
                            // An empty first page shows a toast and leaves the reset list empty.
                            // Refresh and load-more pass items to Add without this check.
                            if (items == null || items.Count == 0)
                            {
                                ToastMessage("暂无评论列表");
                            }
                            else
                            {
                                this._listModel.Add(items, isCommentOpen);
                            }
                        }
                        break;
                    case HandleType.Refresh:
                        this._listModel.Reset();
                        this._listModel.Add(items, isCommentOpen);
                        break;
                    case HandleType.IncreaseLoad:
                        this._listModel.Add(items, isCommentOpen);
                        break;
                }
            }
        }

        #endregion

        #region 评价信息
        private void PostNewGetCourseCommentInfoCommand(int courseId, int classId)
        {
            // The loading overlay appears, and input is disabled, before the request is sent. It
            // stays up until the list's first load completes or a failure swaps it for the retry
            // layout.
            ShowLoadStateLayout(LoadState.Loading);

            var cmd = new CommandOfGetCourseCommentInfo()
            {
                DeliveryParam = new CourseCommentInfoParams()
                {
                    AccountId = UserConfigInfos.Instance().Id,
                    CourseId = courseId,
                    ClassId = classId,
                    TypeCode = _configInfo.IsStudent ? (int)DradarelClientType.Student : (int)DradarelClientType.Teacher
                }
            };
            cmd.NotifyResult += GetCourseCommentInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetCourseCommentInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                this.ShowLoadStateLayout(LoadState.Repeat);
            }
            else
            {
                var item = (CourseCommentInfoModel) cmd.Model;
                this.AvgRadRating.Value = Convert.ToDouble(item.Average);
                this.AvgRadRatingOfTeacher.Value = Convert.ToDouble(item.AverageOfTeacher);
                this.AvgRadRatingOfStudent.Value = Convert.ToDouble(item.AverageOfStudent);
                // The server's IsOpen value replaces the locally configured mode and is cast
                // directly to CommentMode.
                _configInfo.Mode = (CommentMode)item.IsOpen;
                _configInfo.IsGetInfo = true;
                // The list is loaded only after the summary succeeds, so the list handler always
                // sees the server's mode.
                LoadFirstRatingListData();
            }
        }

        private void ShowNoticeListGrid(bool visible)
        {
            this.RatingIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// When loading is null the waiting control's state is left unchanged. While the overlay is
        /// visible, the text box and rating ignore input so they cannot be edited mid-load.
        /// </summary>
        private void ShowLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                this.RatingListLoadWaiting.State = loading.Value ? LoadState.Loading : LoadState.Repeat;
            }

            if (visible)
            {
                this.CommentTextBox.IsHitTestVisible = false;
                this.ScoreRating.IsHitTestVisible = false;
            }
            else
            {
                CommentTextBox.IsHitTestVisible = true;
                this.ScoreRating.IsHitTestVisible = true;
            }

            this.RatingListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            // Loading and Repeat both hide the list and show the overlay, differing only in the
            // waiting state. Complete shows the list and removes the overlay.
            switch (state)
            {
                case LoadState.Loading:
                    this.ShowNoticeListGrid(false);
                    this.ShowLoadWaiting(true, true);
                    break;
                case LoadState.Repeat:
                    this.ShowNoticeListGrid(false);
                    this.ShowLoadWaiting(true, false);
                    break;
                case LoadState.Complete:
                    this.ShowNoticeListGrid(true);
                    this.ShowLoadWaiting(false);
                    break;
            }
        }
        #endregion

        private void ToastMessage(string message)
        {
            // Toasts appear inside RightGrid. The failed-add path calls Toaster.Toast without a
            // target instead.
            Toaster.Toast(message, this.RightGrid);
        }

        #region 评价改变

        public event EvaluateChangedEventHandle RatingChanged;

        /// <summary>
        /// Raised only after a successful add, carrying the score returned by the server.
        /// </summary>
        protected virtual void OnRatingChanged(double rating)
        {
            EvaluateChangedEventHandle handle = RatingChanged;
            if (handle != null) handle(rating);
        }
        #endregion

        #region 选择评论类型

        /// <summary>
        /// 查看全部评论
        /// </summary>
        private void OnSelectAverageRating(object sender, RoutedEventArgs e)
        {
            // Choosing the tab that is already active does nothing. Otherwise the filter changes
            // and a full first load runs, resetting the viewer and the list.
            if (_sortType == CommentSourceType.All) return;
            _sortType = CommentSourceType.All;
            LoadFirstRatingListData();
        }

        /// <summary>
        /// 查看老师评价
        /// </summary>
        private void OnSelectTeacherRating(object sender, RoutedEventArgs e)
        {
            // Same pattern as the All tab, filtering to teacher comments.
            if (_sortType == CommentSourceType.Teacher) return;
            _sortType = CommentSourceType.Teacher;
            LoadFirstRatingListData();
        }

        /// <summary>
        /// 查看学生评价
        /// </summary>
        private void OnSelectStudentRating(object sender, RoutedEventArgs e)
        {
            // Same pattern, filtering to student comments.
            if (_sortType == CommentSourceType.Student) return;
            _sortType = CommentSourceType.Student;
            LoadFirstRatingListData();
        }

        #endregion               
    }
}
