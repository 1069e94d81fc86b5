/*
 * Shows a student's wrong or unanswered questions in a paged list, with a detail pane, keyword
 * search, a filter dialog and a multi-select delete mode. Each load builds a command with the
 * student id, paging and filter values and starts it through the business command manager. The
 * reply arrives in cmd_NotifyResult, which drops any reply but the latest request's and then
 * resets or appends to the view model. Both question kinds keep their own keyword and filter
 * query, chosen by _sortType, so switching kinds restores each one's search.
 */
#region using

using VeldaRel.Business.Enum;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.Component.NewEdit;
using VeldaRel.ViewModel.Question;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BusCmdManager = VeldaRel.Business.Cmd.BusinessCommandManager;
using BusCmd = VeldaRel.Business.Cmd.Command;
using BusCmdArgs = VeldaRel.Business.Cmd.CommandOfLoadWrongAnswerListInStudent;
using BusCmdArgs2 = VeldaRel.Business.Cmd.CommandOfDeleteWrongAnswerListInStudent;
using QueryChg = VeldaRel.Views.Common.Query.QuestionQueryWindow;
using Toast = VeldaRel.Common.Other.Toaster;
using Switch = VeldaRel.Component.Control.SwitchQueryButtonStyle;
using MsgBox = VeldaRel.Views.Common.Messge.UserMessageBox;
using PagedList = VeldaRel.Business.Model.PagedList<VeldaRel.Business.Model.WrongQuestionListModel>;

#endregion

namespace VeldaRel.Views.Student.WrongQuestion
{
    public partial class WrongQuestionCollectionControl
    {
        public WrongQuestionCollectionControl()
        {
            InitializeComponent();
            // The field initializer has already created the view model before this constructor
            // body runs, so the grid binds to a live instance.
            ListGrid.DataContext = _questioneListViewModel;
        }
        #region Member

        /// <summary>
        /// Holds the shown items, the total count, the current page index and the page size that
        /// the load requests use.
        /// </summary>
        private readonly WrongQuestionListViewModel _questioneListViewModel = new WrongQuestionListViewModel();

        //加载参数
        private QuestionQuery _query = new QuestionQuery();

        /// <summary>
        /// Set only when Enter is pressed or a filter is applied, not on each keystroke.
        /// </summary>
        private string _keyword; //错题本的关键词

        /// <summary>
        /// Readonly, so filter changes for this kind are applied in place through Set.
        /// </summary>
        private readonly QuestionQuery _noAnswerQuery = new QuestionQuery();

        private string _noAnswerKeyword; //未解答的关键词

        //错题类型枚举（是sortType）
        private WrongQuestionType _sortType;

        //页面是否初始化（已完成）
        private bool _inited;

        //最近一次发出的列表请求
        private BusCmd _latestListCmd;

        #endregion

        /// <summary>
        /// Releases only the detail pane; nothing else in this control is released here.
        /// </summary>
        public void Dispose()
        {
            DetailControl.Dispose();
        }


        #region Public

        /// <summary>
        /// Acts once: _inited is set at the end, so later calls return at once. It starts on the
        /// Wrong kind with a fresh Wrong query and posts the first page request. The reply comes
        /// later through cmd_NotifyResult.
        /// </summary>
        public void Config()
        {
            if (_inited)
            {
                return;
            }
            ShowDetailGridVisible(false);

            // Replaces only the Wrong query; the NoAnswer query keeps its field-initialized value.
            _query = new QuestionQuery(); //最初新建

            _sortType = WrongQuestionType.Wrong;

            LoadFirstWrongAnswerList();


            _inited = true;
        }

        #endregion

        /// <summary>
        /// Builds the list request, subscribes the result handler and records the request as the
        /// latest before starting it. The enum values are sent as their int values.
        /// </summary>
        private void PostNewWrongAnswerListCommand(Business.Cmd.HandleType type, int pageIndex, int pageSize, WrongQuestionType sortType, string keyword, int stageId, int gradeId, int subjectId, QuestionType questionType)
        {
            var cmd = new BusCmdArgs()
            {
                HandleType = type,
                DeliveryParam = new WrongTitleParams()
                {
                    StudentId = UserConfigInfos.Instance().Id,
                    SubjectId = subjectId,
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    KeyWord = keyword,
                    Type = (int)sortType,
                    SchoolStageId = stageId,
                    GradeId = gradeId,
                    QuestionType = (int)questionType
                }
            };
            cmd.NotifyResult += cmd_NotifyResult;
            // Assigned before Start, so a reply that came back within Start would still pass the
            // latest-request check in cmd_NotifyResult.
            _latestListCmd = cmd;
            BusCmdManager.Start(cmd);
        }

        /// <summary>
        /// For example, say a Wrong refresh is posted and then the user switches to NoAnswer, which
        /// posts a first load. When the refresh reply arrives, _latestListCmd is the first-load
        /// command, so the refresh reply is ignored and no Wrong items land in the NoAnswer list.
        /// </summary>
        private void cmd_NotifyResult(BusCmd cmd)
        {
            // Only the reply to the most recent list request is applied.
            if (!ReferenceEquals(cmd, _latestListCmd))
            {
                return;
            }
            // The viewer is told the outcome before failures are handled, so it hears every reply
            // that passes the latest-request check.
            QuestionIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load shows the retry layout. A failed refresh or incremental
                // load just shows a toast and leaves the current list as it is.
                if (cmd.HandleType == Business.Cmd.HandleType.FirstLoad)
                {
                    ShowQuestionListStateLayout(LoadState.Repeat); //显示点击重新加载
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            var param = (WrongTitleParams)cmd.DeliveryParam;
            // The kind is read back from the request, not from _sortType, so items are tagged with
            // the kind they were fetched for.
            var wrongType = (WrongQuestionType)param.Type;

            // This cast throws if a successful reply's model is not this paged list type.
            var model = (PagedList)cmd.Model;

            switch (cmd.HandleType)
            {
                case Business.Cmd.HandleType.FirstLoad:
                    ShowQuestionListStateLayout(LoadState.Complete);
                    // The list is cleared before the empty check, so an empty first page leaves an
                    // empty list plus a toast.
                    _questioneListViewModel.Reset();
                    var items = model.Items;
                    if (items == null || items.Count == 0)
                    {
                        ToastMessage("暂无试题列表.");
                        return;
                    }
                    _questioneListViewModel.TotalCount = (int)model.TotalCount;
                    _questioneListViewModel.Add(items, wrongType);
                    break;
                case Business.Cmd.HandleType.Refresh:
                    var items2 = model.Items;
                    // Unlike a first load, a refresh has no empty check and passes the items
                    // straight to Add.
                    _questioneListViewModel.Reset();
                    _questioneListViewModel.TotalCount = (int)model.TotalCount; //刷新时需要重新赋值
                    _questioneListViewModel.Add(items2, wrongType);
                    break;
                case Business.Cmd.HandleType.IncreaseLoad:
                    var items3 = model.Items;
                    // An incremental load appends without a reset, and TotalCount is taken again
                    // from each reply.
                    _questioneListViewModel.TotalCount = (int)model.TotalCount;
                    _questioneListViewModel.Add(items3, wrongType);
                    break;
            }
        }

        private void IncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            // Other load action values do nothing.
            switch (loadaction)
            {
                case LoadAction.Refresh: //刷新
                    RefreshWrongAnswerList();
                    break;
                case LoadAction.Increase: //增量
                    IncreaseLoadWrongAnswerList();
                    break;
            }
        }

        private void SetCurrentKeyword()
        {
            // The trimmed text is stored for the kind now shown. For example, typing " abc " while
            // on NoAnswer sets _noAnswerKeyword to "abc" and leaves _keyword alone.
            var keyword = KeywordTextBox.Text.Trim();
            if (_sortType == WrongQuestionType.Wrong)
            {
                _keyword = keyword;
            }
            else
            {
                _noAnswerKeyword = keyword;
            }
        }

        private string GetCurrentKeyword()
        {
            // Wrong gets its own keyword; every other kind gets the NoAnswer keyword.
            if (_sortType == WrongQuestionType.Wrong)
            {
                return _keyword;
            }
            return _noAnswerKeyword;
        }

        private QuestionQuery GetCurrentQuery()
        {
            // Same split as the keyword: Wrong gets _query and every other kind gets
            // _noAnswerQuery.
            if (_sortType == WrongQuestionType.Wrong)
            {
                return _query;
            }
            return _noAnswerQuery;
        }

        /// <summary>
        /// Starts again from page 1. The Loading state hides the list until a reply sets Complete.
        /// </summary>
        private void LoadFirstWrongAnswerList()
        {
            ShowDetailGridVisible(false);
            ShowQuestionListStateLayout(LoadState.Loading);
            QuestionIncrementalViewer.Reset();

            var keyword = GetCurrentKeyword();
            var query = GetCurrentQuery();
            PostNewWrongAnswerListCommand(Business.Cmd.HandleType.FirstLoad, 1, _questioneListViewModel.OnePageSize,
                _sortType, keyword,
                query.StageId, query.GradeId, query.SubjectId, query.Type);
        }

        private void IncreaseLoadWrongAnswerList()
        {
            var keyword = GetCurrentKeyword();
            var query = GetCurrentQuery();
            // The next page is the view model's PageIndex plus one; for example, PageIndex 2
            // requests page 3.
            PostNewWrongAnswerListCommand(Business.Cmd.HandleType.IncreaseLoad,
                _questioneListViewModel.PageIndex + 1,
                _questioneListViewModel.OnePageSize,
                _sortType, keyword,
                query.StageId, query.GradeId, query.SubjectId, query.Type);
        }

        private void RefreshWrongAnswerList()
        {
            // Refresh also asks for page 1 but keeps the list visible and does not reset the
            // viewer; the reply replaces the items.
            ShowDetailGridVisible(false);

            var keyword = GetCurrentKeyword();
            var query = GetCurrentQuery();
            PostNewWrongAnswerListCommand(Business.Cmd.HandleType.Refresh,
                1,
                _questioneListViewModel.OnePageSize,
                _sortType, keyword,
                query.StageId, query.GradeId, query.SubjectId, query.Type);
        }

        private void IncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // In editing mode a selection change only updates the delete count and never opens the
            // detail pane.
            if (QuestionNewEditBar.State == ToolbarState.Editing)
            {
                QuestionNewEditBar.WillDeleteCount = QuestionIncrementalViewer.IncreaseListBox.SelectedItems.Count;
                return;
            }
            var item1 = (WrongQuestionItem)((ListBox)sender).SelectedItem;
            // A cleared selection gives null and is ignored; a chosen item opens its detail for
            // the current kind.
            if (item1 == null)
            {
                return;
            }
            ShowDetailGridVisible(true);
            DetailControl.LoadQuestionDetail(item1, _sortType);
        }

        private void ShowDetailGridVisible(bool visible)
        {
            DetailControl.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ToastMessage(string message)
        {
            Toast.Toast(message);
        }

        private void ShowQuestionList(bool visible)
        {
            QuestionIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowQuestionListStateLayout(LoadState state)
        {
            // The list is visible only in the Complete state; in any other state only the waiting
            // control shows.
            ShowQuestionList(state == LoadState.Complete);
            QuestionListLoadWaiting.State = state;
        }

        private void OnTryLoadQuestionList()
        {
            // This reset repeats the one inside LoadFirstWrongAnswerList before the first page is
            // requested again.
            QuestionIncrementalViewer.Reset();
            LoadFirstWrongAnswerList();
        }

        /// <summary>
        /// 修改 错题查看器 题目列表(listbox) 的选择模式
        /// </summary>
        private void ChangeQuestionListBoxSelectionMode(bool multi)
        {
            QuestionIncrementalViewer.IncreaseListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        private void ClearQuestionListSelected()
        {
            // An index of -1 clears the selection in both single and multiple modes.
            QuestionIncrementalViewer.IncreaseListBox.SelectedIndex = -1;
        }

        /// <summary>
        ///  进入编辑状态
        /// </summary>
        private void QuestionNewEditBar_OnEdit()
        {
            ChangeQuestionListBoxSelectionMode(true);
            // Clearing on entry keeps the item shown in detail from counting toward the delete.
            ClearQuestionListSelected();
        }

        /// <summary>
        /// 退出编辑状态
        /// </summary>
        private void QuestionNewEditBar_OnFinish()
        {
            ChangeQuestionListBoxSelectionMode(false);
        }

        /// <summary>
        /// Asks for confirmation, then sends the ids of all selected items under the current kind.
        /// The edit bar is reset at once, without waiting for the delete reply.
        /// </summary>
        private void QuestionNewEditBar_OnDelete()
        {
            if (
             !MsgBox.Show(Application.Current.MainWindow, "所有选中的试题都会被删除。\n确定要删除吗？",
                 "提示", false))
            {
                return;
            }

            var items = QuestionIncrementalViewer.IncreaseListBox.SelectedItems;

            var targets = items.Cast<WrongQuestionItem>().ToList();
            var ids = targets.Select(t => t.Id).ToList();

            PostNewDeleteWrongTitleCommand((int)_sortType, ids);

            QuestionNewEditBar.Reset();
        }

        private void PostNewDeleteWrongTitleCommand(int sortType, System.Collections.Generic.IList<int> idList)
        {
            // The whole control stays disabled until the delete reply re-enables it, so no edit or
            // load can start meanwhile.
            this.IsEnabled = false;
            var cmd = new BusCmdArgs2()
            {
                DeliveryParam = new DeleteWrongTitleListParams()
                {
                    StudentId = UserConfigInfos.Instance().Id,
                    Type = sortType,
                    IdList = idList
                }
            };
            cmd.NotifyResult += DeleteWrongTitle_NotifyResult;
            BusCmdManager.Start(cmd);
        }

        private void DeleteWrongTitle_NotifyResult(BusCmd cmd)
        {
            // With either result the control is enabled again and the list returns to single
            // selection with nothing selected.
            this.IsEnabled = true;
            ClearQuestionListSelected();
            ChangeQuestionListBoxSelectionMode(false);
            // Only a successful delete reloads page 1, so after a failure the list is unchanged.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                ShowDetailGridVisible(false);
                LoadFirstWrongAnswerList();
            }
        }

        private void QuestionNewEditBar_OnEditStateChanged(ToolbarState state)
        {
            if (state == ToolbarState.Editing)
            {
                // While editing, refresh, load-more and keyword input are turned off, so the list
                // cannot change under the selection.
                QuestionIncrementalViewer.CanRefresh = false;
                QuestionIncrementalViewer.CanIncrease = false;
                KeywordTextBox.IsEnabled = false;
                QueryButton.Visibility = Visibility.Hidden; //这样可以多占据一下空间
            }
            else
            {
                QuestionIncrementalViewer.CanRefresh = true;
                QuestionIncrementalViewer.CanIncrease = true;
                KeywordTextBox.IsEnabled = true;
                QueryButton.Visibility = Visibility.Visible;
            }
        }

        private void KeyBox_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Enter stores the keyword and reloads; other keys just edit the text.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                SetCurrentKeyword();
                LoadFirstWrongAnswerList();
            }
        }

        /// <summary>
        /// 查询条件弹出
        /// </summary>
        private void OnQuery(object sender, RoutedEventArgs e)
        {
            // The dialog opens with the current kind's filter values.
            var currentQuery = GetCurrentQuery();
            var result = QueryChg.Show(Application.Current.MainWindow,
                currentQuery.StageId, currentQuery.GradeId, currentQuery.SubjectId, currentQuery.Type, false);
            if (result.Suc)
            {
                // The query is changed in place, and the box text is stored as the keyword too.
                // The button style then follows whether the query still matches the defaults.
                currentQuery.Set(result);
                SetCurrentKeyword();

                Switch.SwitchStyle(QueryButton, currentQuery.IsSameWithDefault());

                LoadFirstWrongAnswerList();
            }
        }

        private void OnSelectWrongQuestion(object sender, RoutedEventArgs e)
        {
            // Does nothing if Wrong is already shown.
            if (_sortType == WrongQuestionType.Wrong)
            {
                return;
            }

            _sortType = WrongQuestionType.Wrong;

            ShowDetailGridVisible(false);
            _questioneListViewModel.Reset();

            // Puts Wrong's saved keyword back in the box. Text typed but not committed with Enter
            // is replaced without being saved.
            KeywordTextBox.Text = GetCurrentKeyword();

            Switch.SwitchStyle(QueryButton, GetCurrentQuery().IsSameWithDefault());

            // Leaves edit mode and single-selection mode before loading, so no multi-selection
            // carries over to the other kind.
            QuestionNewEditBar.Reset();

            ChangeQuestionListBoxSelectionMode(false);

            LoadFirstWrongAnswerList();


        }

        private void OnSelectNoAnswerQuestion(object sender, RoutedEventArgs e)
        {
            // Same steps as the Wrong switch, for the NoAnswer kind and its own keyword and query.
            if (_sortType == WrongQuestionType.NoAnswer)
            {
                return;
            }

            _sortType = WrongQuestionType.NoAnswer;

            ShowDetailGridVisible(false);
            _questioneListViewModel.Reset();

            // The NoAnswer keyword saved earlier goes back in the box, replacing any uncommitted
            // text.
            KeywordTextBox.Text = GetCurrentKeyword();

            Switch.SwitchStyle(QueryButton, GetCurrentQuery().IsSameWithDefault());

            QuestionNewEditBar.Reset();

            ChangeQuestionListBoxSelectionMode(false);

            LoadFirstWrongAnswerList();
        }
    }
}
