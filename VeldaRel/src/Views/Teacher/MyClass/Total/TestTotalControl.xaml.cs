/*
 * Shows a course's test statistics for a class using two chained requests. The first request
 * fetches totals, and its handler stores the overall response and accuracy rates. A second request
 * then fetches the question list that fills the rows. Config saves the ids and starts the first
 * request. The load-state layout stays at Loading until the second handler finishes or either
 * request fails. Clicking a row raises WatchQuestionTotal with the ids, the full info list and the
 * clicked row's index, and leaves the detail view to a subscriber.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.ViewModel.Total;

namespace VeldaRel.Views.Teacher.MyClass.Total
{
    /// <summary>
    ///     TestTotalControl.xaml 的交互逻辑
    /// </summary>
    public partial class TestTotalControl
    {
        private readonly TestTotalViewModel _detailsViewModel = new TestTotalViewModel();

        private int _classId;
        private int _courseId;

        #region ----构造函数----
        public TestTotalControl()
        {
            InitializeComponent();
            // Only TestTotalInfoGrid is bound to the view model, and it stays collapsed until the
            // list stage completes.
            TestTotalInfoGrid.DataContext = _detailsViewModel;
        }

        public void Config(int classId, int courseId)
        {
            _classId = classId;
            _courseId = courseId;
            OnTryLoadTestTotal();
        }
        #endregion

        #region ----IncreaseList的OnItem事件触发----
        private void IncreaseListBox_OnClickItem(ListBoxItem sender)
        {
            var info = (TestTotalInfos)sender.Content;
            // An item with null content is ignored. Otherwise the row's own Index is passed on,
            // not a position worked out here.
            if (info == null) return;
            var index = info.Index;

            // The whole list goes out with the index, so subscribers get every row and know which
            // one was clicked.
            var list = _detailsViewModel.GetTotalInfoList();

            OnWatchQuestionTotal(_classId, _courseId, list, index);
        }

        /// <summary>
        /// Arguments are the class id, the course id, the info list and the clicked index, in that
        /// order.
        /// </summary>
        public event Action<int, int, IList<QuestionTestTotalItemInfo>, int> WatchQuestionTotal;
        protected virtual void OnWatchQuestionTotal(int classId, int courseId, IList<QuestionTestTotalItemInfo> totalInfos, int index)
        {
            // With no subscriber, a click does nothing.
            if (WatchQuestionTotal != null)
                WatchQuestionTotal(classId, courseId, totalInfos, index);

        }
        #endregion

        #region ----显示及隐藏界面----
        private void ShowTestTotalInfoGrid(bool visible)
        {
            TestTotalInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region ----获取测试统计信息----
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

        private void TestTotal_NotifyResult(Command cmd)
        {
            //主线程
            try
            {
                // A failure here ends the chain, so the question list is never requested.
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                    //如果当前窗口处于展示状态，才进行Toast.
                    if (Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }
                var model = (QuestionTotalRateModel)cmd.Model;

                // Reset runs before the rates are set and before the list request. The rows added
                // later therefore join these fresh totals.
                _detailsViewModel.Reset();
                // Rates arrive as percentages and are scaled to fractions. For example, a
                // TotalResponseRate of 85 becomes 0.85.
                _detailsViewModel.TotalAnswerRatio = model.TotalResponseRate / 100f;
                _detailsViewModel.TotalCorrentRatio = model.TotalAccurateRate / 100f;

                //接下来去获取具体的list信息
                var param = (ClassCourseDetailsParams)cmd.UriParam;
                // The ids come from this command's own UriParam. The list request therefore
                // matches the totals just received, even if Config has stored other ids since.
                PostNewTestQuestionListCommand(param.ClassId, param.CourseId);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
        #endregion

        #region ----获取测试列表信息----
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
        private void TestQuestionList_NotifyResult(Command cmd)
        {
            //主线程
            try
            {
                // Only the list stage notifies the incremental viewer. The totals stage never
                // does.
                TestIncrementalViewer.Notify(cmd.LoadResult);

                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                    //如果当前窗口处于展示状态，才进行Toast.
                    if (Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }

                ShowLoadStateLayout(LoadState.Complete);

                // Only the Items of the paged result are used.
                var model = ((PagedList<ClassCourseQuestionStatListModel>)cmd.Model).Items;

                if (model == null || model.Count == 0)
                {
                    if (Visibility == Visibility.Visible)
                    {
                        //第一页，且无数，才显示提示信息.
                        ToastMessage("暂无测验统计信息.");
                    }
                }
                else
                {
                    // There is no Reset here, because the rows add to the model already reset in
                    // TestTotal_NotifyResult.
                    _detailsViewModel.Add(model);

                    //将ListBox自动滚动到顶部
                    if (TestIncrementalViewer.IncreaseListBox.Items.Count > 0)
                    {
                        // Scrolling to the first item makes each reload start at the top of the
                        // list.
                        TestIncrementalViewer.IncreaseListBox.ScrollIntoView(
                            TestIncrementalViewer.IncreaseListBox.Items[0]);
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
        #endregion

        #region ----辅助方法----
        private void ToastMessage(string message)
        {
            Toaster.Toast(message, null);
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            ShowTestTotalInfoGrid(state == LoadState.Complete);
            // Only Complete shows the info grid. Loading and Repeat keep it collapsed behind the
            // waiting control.
            TestTotalLoadWaiting.State = state;
        }
        #endregion

        #region ----加载测试统计信息----
        private void OnTryLoadTestTotal()
        {
            ShowLoadStateLayout(LoadState.Loading);
            PostNewTestTotalCommand(_classId, _courseId);
        }
        #endregion
    }
}
