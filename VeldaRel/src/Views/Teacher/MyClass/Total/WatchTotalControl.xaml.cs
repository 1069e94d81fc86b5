/*
 * Shows a class's watch records for one course. Config stores the class and course ids and sends
 * one command. Its handler updates the incremental viewer and the load-state layout, and on
 * success replaces the view model's rows with the returned list. A failed load shows the Repeat
 * state and, while the control is visible, the command's error message.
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
    ///     WatchTotalControl.xaml 的交互逻辑
    /// </summary>
    public partial class WatchTotalControl
    {
        private readonly WatchTotalViewModel _detailsViewModel = new WatchTotalViewModel();

        private int _classId;
        private int _courseId;

        #region ----构造函数----
        public WatchTotalControl()
        {
            InitializeComponent();
            // WatchTotalGrid exists only after InitializeComponent, so the binding has to follow
            // that call.
            WatchTotalGrid.DataContext = _detailsViewModel;
        }

        public void Config(int classId, int courseId)
        {
            _classId = classId;
            _courseId = courseId;
            OnTryLoadWatchTotal();
        }
        #endregion

        #region ----加载观看信息----
        private void OnTryLoadWatchTotal()
        {
            // Loading collapses the info grid until the handler sets Complete or Repeat.
            ShowLoadStateLayout(LoadState.Loading);
            PostNewWatchTotalCommand(_classId, _courseId);
        }
        #endregion

        #region ----显示及隐藏界面----
        private void ShowWatchTotalInfoGrid(bool visible)
        {
            WatchTotalInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region ----获取观看信息----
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

        private void WatchTotal_NotifyResult(Command cmd)
        {
            //主线程
            try
            {

                // Notify runs before the failure check, so the viewer receives both failed and
                // successful results.
                WatchIncrementalViewer.Notify(cmd.LoadResult);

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

                // Reset runs before the result is checked, so an empty reply clears earlier rows.
                _detailsViewModel.Reset();
                var model = (IList<ClassCourseWatchModel>)cmd.Model;

                if (model == null || model.Count == 0)
                {
                    // The empty-result toast appears only while this control is visible.
                    if (Visibility == Visibility.Visible)
                    {
                        //第一页，且无数，才显示提示信息.
                        ToastMessage("暂无观看信息数据信息.");
                    }
                }
                else
                {
                    _detailsViewModel.Add(model);
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a failed cast of cmd.Model, is only logged.
                LogHelper.WriteException(ex);
            }
        }
        #endregion

        #region ----辅助方法----
        private void ShowLoadStateLayout(LoadState state)
        {
            // Only Complete shows the info grid. Loading and Repeat leave the waiting control in
            // view.
            ShowWatchTotalInfoGrid(state == LoadState.Complete);
            WatchTotalLoadWaiting.State = state;
        }
        private void ToastMessage(string message)
        {
            Toaster.Toast(message, null);
        }
        #endregion
    }
}
