/*
 * Shows a class's watch-count statistics for one course. Config stores the ids and starts one
 * command. Its NotifyResult handler forwards the result to the incremental viewer and sets the
 * load-state layout. On success it replaces the view model's contents with the list carried inside
 * the returned ClassCourseWatchCountModel. A failure shows the Repeat state and, while the control
 * is visible, the command's error message. Exceptions in the handler are only logged.
 */
using System;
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
    ///     WatchCountTotalControl.xaml 的交互逻辑
    /// </summary>
    public partial class WatchCountTotalControl
    {
        private readonly WatchCountTotalViewModel _detailsViewModel = new WatchCountTotalViewModel();

        private int _classId;
        private int _courseId;

        #region ----构造器----
        public WatchCountTotalControl()
        {
            InitializeComponent();
            // WatchCountTotalGrid exists only after InitializeComponent, so the binding follows
            // that call.
            WatchCountTotalGrid.DataContext = _detailsViewModel;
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
            OnTryLoadWatchCountTotal();
        }
        #endregion

        #region ----加载统计信息----
        private void OnTryLoadWatchCountTotal()
        {
            // Loading collapses the info grid until the handler sets Complete or Repeat.
            ShowLoadStateLayout(LoadState.Loading);
            PostNewWatchCountTotalCommand(_classId, _courseId);
        }
        #endregion

        #region ----显示及隐藏界面----
        private void ShowWatchCountTotalInfoGrid(bool visible)
        {
            WatchCountTotalInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region ----获取统计信息----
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

        private void WatchCountTotal_NotifyResult(Command cmd)
        {
            //主线程
            try
            {

                // Notify runs before the failure check, so the viewer receives both failed and
                // successful results.
                WatchCountIncrementalViewer.Notify(cmd.LoadResult);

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

                // Reset runs before the model is read, so an empty reply clears rows from an
                // earlier load.
                _detailsViewModel.Reset();
                var model = (ClassCourseWatchCountModel)cmd.Model;
                // The rows are a property of the wrapper model, not the model itself.
                var watchCountStatiList = model.WatchCountStatiList;

                if (watchCountStatiList == null || watchCountStatiList.Count == 0)
                {
                    // The empty-result toast appears only while this control is visible, so a
                    // hidden instance stays quiet.
                    if (Visibility == Visibility.Visible)
                    {
                        //第一页，且无数，才显示提示信息.
                        ToastMessage("暂无作答时间统计信息数据信息.");
                    }
                }
                else
                {
                    _detailsViewModel.Add(watchCountStatiList);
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
            // Only Complete shows the info grid. Loading and Repeat leave the waiting control in
            // view.
            ShowWatchCountTotalInfoGrid(state == LoadState.Complete);
            WatchCountTotalLoadWaiting.State = state;
        }
        #endregion
    }
}
