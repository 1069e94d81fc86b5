/*
 * Shows a class's answer statistics for one course and switches between objective and subjective
 * results. Config stores the class and course ids, which every later request reuses, and starts
 * the objective load. The two selection handlers set _isObjective and send their own request. Each
 * request is a business command whose NotifyResult handler updates the incremental viewer and the
 * load-state layout, and on success replaces the view model's rows with the returned list. Config
 * must run before any selection, because until then both ids are 0.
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
    ///     AnswerTotalControl.xaml 的交互逻辑
    /// </summary>
    public partial class AnswerTotalControl
    {
        /// <summary>
        /// Set as the DataContext of AnswerTotalGrid in the constructor, so the grid shows whatever
        /// Reset and Add leave in it.
        /// </summary>
        private readonly AnswerTotalViewModel _detailsViewModel = new AnswerTotalViewModel();

        /// <summary>
        /// Picks which request OnTryLoadAnswerTotal sends. Config sets it to objective, each click to its own kind.
        /// </summary>
        private bool _isObjective;

        private int _classId;
        private int _courseId;

        #region ----构造器----
        public AnswerTotalControl()
        {
            InitializeComponent();
            // AnswerTotalGrid exists only after InitializeComponent, so the binding has to follow
            // that call.
            AnswerTotalGrid.DataContext = _detailsViewModel;
        }

        /// <summary>
        ///     配置界面
        /// </summary>
        /// <param name="classId">班级ID</param>
        /// <param name="courseId">课程ID</param>
        public void Config(int classId, int courseId)
        {
            _classId = classId;
            _courseId = courseId;
            // Every Config returns to the objective view. The checked button then matches the
            // request OnTryLoadAnswerTotal sends.
            _isObjective = true;
            ObjectiveButton.IsChecked = true;

            OnTryLoadAnswerTotal();
        }
        #endregion

        #region ----加载答案统计----
        private void OnTryLoadAnswerTotal()
        {
            // Loading collapses the info grid until a handler sets Complete or Repeat.
            ShowLoadStateLayout(LoadState.Loading);
            if (_isObjective)
            {
                PostNewObjectiveAnswertTotalCommand(_classId, _courseId);
            }
            else
            {
                PostNewSubjectiveAnswertTotalCommand(_classId, _courseId);
            }
        }

        private void ShowAnswerTotalInfoGrid(bool visible)
        {
            AnswerTotalInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnSelectObjectiveAnswerTotal(object sender, RoutedEventArgs e)
        {
            // Storing the kind means a later OnTryLoadAnswerTotal repeats this choice. The request
            // reuses the ids saved by Config.
            _isObjective = true;
            ShowLoadStateLayout(LoadState.Loading);
            PostNewObjectiveAnswertTotalCommand(_classId ,_courseId);
        }

        private void OnSelectSubjectiveAnswerTotal(object sender, RoutedEventArgs e)
        {
            _isObjective = false;
            ShowLoadStateLayout(LoadState.Loading);
            PostNewSubjectiveAnswertTotalCommand(_classId, _courseId);

        }
        #endregion

        #region ----获取客观题答案统计----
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
            // Each click builds a new command with its own subscription. Every successful response
            // resets the view model first, so the last one handled decides what the grid shows.
            cmd.NotifyResult += GetObjectiveStatiByCorrectRateList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetObjectiveStatiByCorrectRateList_NotifyResult(Command cmd)
        {
            //主线程
            try
            {

                // Notify runs before the failure check, so the viewer receives both failed and
                // successful results.
                AnswerTotalIncrementalViewer.Notify(cmd.LoadResult);

                if (cmd.LoadResult == LoadResult.Failed)
                {
                    // Repeat keeps the info grid collapsed, and the error toast below appears only
                    // while the control itself is visible.
                    ShowLoadStateLayout(LoadState.Repeat);
                    //如果当前窗口处于展示状态，才进行Toast.
                    if (Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }

                ShowLoadStateLayout(LoadState.Complete);

                // Reset runs even when the result is empty, so an empty reply clears rows left by
                // the other question kind.
                _detailsViewModel.Reset();
                var model = (IList<WatchCountStatiModel>)cmd.Model;

                if (model == null || model.Count == 0)
                {

                    // This tests the inner info grid, which the Complete state just above has made
                    // visible. The subjective handler tests the control's own Visibility instead.
                    if (AnswerTotalInfoGrid.Visibility == Visibility.Visible)
                    {
                        //第一页，且无数，才显示提示信息.
                        ToastMessage("暂无客观题作答统计信息.");
                    }
                }
                else
                {
                    _detailsViewModel.Add(model);
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including a failed cast of cmd.Model, is only logged. The
                // layout stays in whatever state it had reached.
                LogHelper.WriteException(ex);
            }
        }
        #endregion

        #region ----获取主观题答案统计----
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
        private void GetSubjectiveStatiByScoreList_NotifyResult(Command cmd)
        {
            //主线程
            try
            {

                AnswerTotalIncrementalViewer.Notify(cmd.LoadResult);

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

                // Rows are replaced here in the same way, so switching kinds never mixes the two
                // lists.
                _detailsViewModel.Reset();
                var model = (IList<WatchCountStatiModel>)cmd.Model;

                if (model == null || model.Count == 0)
                {
                    if (Visibility == Visibility.Visible)
                    {
                        //第一页，且无数，才显示提示信息.
                        ToastMessage("暂无主观题作答统计信息数据信息.");
                    }
                }
                else
                {
                    _detailsViewModel.Add(model);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        #endregion

        #region ----辅助方法----
        private void ShowLoadStateLayout(LoadState state)
        {
            // Only Complete shows the info grid. Loading and Repeat collapse it and leave the
            // waiting control to show the state.
            ShowAnswerTotalInfoGrid(state == LoadState.Complete);
            AnswerTotalLoadWaiting.State = state;
        }
        private void ToastMessage(string message)
        {
            Toaster.Toast(message, null);
        }
        #endregion
    }
}
