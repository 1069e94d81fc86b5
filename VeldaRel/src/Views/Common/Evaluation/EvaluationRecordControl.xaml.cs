/*
 * Shows a course's comment records in a paged list. Config stores the course id and first requests
 * a composite comment summary. Only when that succeeds does its result handler fill the list model
 * and request the first page of comment details. Every detail result goes to one handler that
 * branches on the command's HandleType: first load resets and fills the list, refresh replaces it,
 * and an incremental load appends. The incremental viewer drives refresh and append requests, and
 * the Waiting layer both blocks the control during the summary request and offers a retry after a
 * failed first page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Component.IncrementalViewer;

using VeldaRel.ViewModel.Other;


namespace VeldaRel.Views.Common.Evaluation
{
    /// <summary>
    /// 课程评价记录列表界面
    /// </summary>
    public partial class EvaluationRecordControl//评价记录列表控件
    {

        /// <summary>
        /// 课程ID
        /// </summary>
        private int _courseId;
        /// <summary>
        /// 列表对象
        /// </summary>
        private readonly EvaluationRecordListViewModel _listModel = new EvaluationRecordListViewModel();

        public EvaluationRecordControl()
        {
            InitializeComponent();
            // Bindings inside ContentGrid resolve against the list model, which field
            // initialisation has already created by this point.
            ContentGrid.DataContext = _listModel;
        }
        /// <summary>
        /// 列表排序类型
        /// </summary>
        private CommentSourceType _sortType = CommentSourceType.All;

        /// <summary>
        /// 客户端类型
        /// </summary>
        private int _clientType = 0;

        /// <summary>
        /// 设置
        /// </summary>
        public void Config(int courseId)
        {
            // The id is stored before any request because every later refresh, append and retry
            // reads _courseId.
            _courseId = courseId;
            PostNewGetCourseCommentCompositCommand();
        }
        /// <summary>
        /// 发起获取课程信息命令
        /// </summary>
        private void PostNewGetCourseCommentCompositCommand()
        {
            //显示加载
            Waiting.Visibility = Visibility.Visible;
            // The control stays disabled until the summary result handler re-enables it, so user
            // input cannot start a details request while the summary is still pending.
            IsEnabled = false;

            // The summary request sends 1 for teachers and 2 for any other user type; the detail
            // requests below send the _clientType field instead.
            var command = new CommandOfGetCourseCommentComposite
            {
                DeliveryParam = new CourseCommentCompositeParams
                {
                   
                    ClientType = UserConfigInfos.Instance().UserType == Business.Enum.UserType.Teacher ? 1 : 2,
                    CourseId = _courseId

                }

            };
            // The handler is attached before Start so it is in place whenever the command reports
            // its result.
            command.NotifyResult += GetCourseCommentComposite_NotifyResult;

            BusinessCommandManager.Start(command);
        }
        /// <summary>
        /// 获取评价与评价列表相关信息结果
        /// </summary>
        private void GetCourseCommentComposite_NotifyResult(Command cmd)
        {
            //关闭加载
            Waiting.Visibility = Visibility.Collapsed;
            IsEnabled = true;

            // On failure the user only sees a toast; no detail request is made and the list stays
            // as it was.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Toaster.Toast(cmd.GetErrorMessage());
            }
            else
            {
                // cmd.Model must be an IList of CouresCommentCompositeModel here; any other type
                // throws InvalidCastException.
                _listModel.Set((IList<CouresCommentCompositeModel>)cmd.Model);

                ShowLoadStateLayout(LoadState.Loading);

                // The first page is the one after the model's current PageIndex, e.g. page 1 when
                // PageIndex is 0.
                PostNewLoadCourseCommentDetialCommand(
                    Business.Cmd.HandleType.FirstLoad, _courseId,
                    _listModel.PageIndex + 1, _listModel.OnePageSize,
                    _sortType,_clientType);
            }
        }

        /// <summary>
        /// 发起加载课程评论详细信息命令
        /// </summary>
        private void PostNewLoadCourseCommentDetialCommand(HandleType type, int courseId,
            int pageIndex, int pageSize, CommentSourceType sortType,int clientType)
        {
            // Each call builds a new command with its own handler subscription, and the account id
            // is read from the user config at send time.
            var command = new CommandOfLoadCourseCommentDetial
            {
                HandleType = type,
                DeliveryParam = new LoadRatingCommentParams
                    {
                        CourseId = courseId,
                        PageIndex = pageIndex,
                        PageSize = pageSize,
                        TypeCode = (int)sortType,
                        ClintType=clientType,
                        AccountId=UserConfigInfos.Instance().Id
                    }
            };
            command.NotifyResult += LoadCourseCommentDetial_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// 加载课程评论详细信息结果
        /// </summary>
        private void LoadCourseCommentDetial_NotifyResult(Command cmd)
        {
            //刷新增量视图
            EvaluationListIncrementalViewer.Notify(cmd.LoadResult);

            // Notify has already run for every outcome, so the viewer's refresh or append
            // indicator ends even when loading fails. Only a failed first load switches to the
            // Repeat layout with its retry; failed refreshes and appends keep the current rows and
            // only show a toast.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // The Items of the paged result are the rows; their page position is not used
                // here.
                var datas = ((PagedList<CourseCommentListModel>)cmd.Model).Items;
                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(LoadState.Complete);
                        
                        // The list is cleared before the empty check, so an empty first page ends
                        // with the list visible but empty, plus a toast.
                        _listModel.ResetEvaluationRecord();
                        if (datas == null || datas.Count == 0)
                        {
                            ToastMessage("暂无评论列表");
                            return;
                        }
                        _listModel.Add(datas);
                        break;
                    case HandleType.Refresh:
                        // Refresh drops the existing rows and puts the returned first page in
                        // their place.
                        _listModel.ResetEvaluationRecord();
                        _listModel.Add(datas);
                        break;
                    case HandleType.IncreaseLoad:
                        // Appended rows follow the existing ones; the next page number is read
                        // from PageIndex each time IncreaseRatingList runs.
                        _listModel.Add(datas);
                        break;
                }
            }
        }
        /// <summary>
        /// 触发增量视图加载行为
        /// </summary>
        private void IncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            // Load actions other than Refresh and Increase do nothing.
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    RefreshRatingList();
                    break;
                case LoadAction.Increase:
                    IncreaseRatingList();
                    break;
            }
        }
        /// <summary>
        /// 下拉刷新数据
        /// </summary>
        private void RefreshRatingList()
        {
            // Refresh always asks for page 1, whatever the current PageIndex.
            PostNewLoadCourseCommentDetialCommand
                (HandleType.Refresh, _courseId, 1,
                _listModel.OnePageSize,_sortType,_clientType);
        }
        /// <summary>
        /// 增加请求数据
        /// </summary>
        private void IncreaseRatingList()
        {
            PostNewLoadCourseCommentDetialCommand(
                    HandleType.IncreaseLoad, _courseId,
                    _listModel.PageIndex + 1, _listModel.OnePageSize,
                    _sortType,_clientType);
        }
        /// <summary>
        /// 显示课程信息区域
        /// </summary>
        private void ShowRecordList(bool visible)
        {
            // Collapsed rather than Hidden, so the list takes no layout space while the loading or
            // retry layer shows.
            EvaluationListIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// 显示加载实践
        /// </summary>
        /// <param name="visible">是否显示</param>
        /// <param name="loading">是否正在加载中，null代表结束加载</param>
        private void ShowLoadWaiting(bool visible, bool? loading = null)
        {

        }
        /// <summary>
        /// 显示加载状态
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowRecordList(false);
                    ShowLoadWaiting(true, true);
                    break;
                case LoadState.Repeat:
                    ShowRecordList(false);
                    ShowLoadWaiting(true, false);
                    break;
                case LoadState.Complete:
                    ShowRecordList(true);
                    ShowLoadWaiting(false);
                    break;
            }
            // Waiting.State is set for every state, including any with no case above.
            Waiting.State = state;
        }
        /// <summary>
        /// 显示提示消息
        /// </summary>
        private void ToastMessage(string message)
        {
            // Passing ContentGrid shows the toast against this control's content area, unlike the
            // summary failure toast.
            Toaster.Toast(message, ContentGrid);
        }
        /// <summary>
        /// 重新尝试加载
        /// </summary>
        private void Waiting_OnTryLoad()
        {
            // The retry repeats only the details first load, because Repeat is only reached after
            // the summary request has already succeeded.
            ShowLoadStateLayout(LoadState.Loading);
            PostNewLoadCourseCommentDetialCommand(
                         Business.Cmd.HandleType.FirstLoad, _courseId,
                         _listModel.PageIndex + 1, _listModel.OnePageSize, _sortType,_clientType);
        }
    }
}
