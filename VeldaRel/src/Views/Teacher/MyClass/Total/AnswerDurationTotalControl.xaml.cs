/*
 * Fetches answer-duration statistics for one class and course pair and displays them. Config
 * stores both ids and starts a load, which sets the Loading state and posts a command. The result
 * handler first notifies the incremental viewer. It then either switches to Repeat on failure, or
 * to Complete before filling the view model with the average duration and the per-answer list.
 * Toasts appear only while the control is Visible. Any exception inside the handler is logged and
 * not rethrown.
 */
using System.Windows;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.ViewModel.Answer;

namespace VeldaRel.Views.Teacher.MyClass.Total
{
    /// <summary>
    ///     Interaction logic for AnswerDurationTotalControl.xaml
    /// </summary>
    public partial class AnswerDurationTotalControl
    {
        /// <summary>
        /// Both ids are kept so that any later load reuses the same pair.
        /// </summary>
        private int _classId;
        private int _courseId;

        public AnswerDurationTotalControl()
        {
            InitializeComponent();
            AnswerDurationTotalGrid.DataContext = _detailsViewModel;
        }

        public void Config(int classId, int courseId)
        {
            _classId = classId;
            _courseId = courseId;
            OnTryLoadAnswerDurationTotal();
        }

        private void OnTryLoadAnswerDurationTotal()
        {
            ShowLoadStateLayout(LoadState.Loading);
            PostNewAnswerDurationTotalCommand(_classId, _courseId);
        }

        private readonly AnswerDurationTotalViewModel _detailsViewModel = new AnswerDurationTotalViewModel();

        private void ShowAnswerDurationTotalInfoGrid(bool visible)
        {
            AnswerDurationTotalInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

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
        /// The viewer is notified before branching, so it learns of failures as well as successes.
        /// </summary>
        private void AnswerDurationTotal_NotifyResult(Command cmd)
        {
            try
            {
                AnswerDurationIncrementalViewer.Notify(cmd.LoadResult);

                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(LoadState.Repeat);

                    // Messages are suppressed while the control is not Visible, so a background
                    // load fails silently.
                    if (Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }

                ShowLoadStateLayout(LoadState.Complete);
                // Resetting before assigning means a load replaces the earlier average and list
                // instead of adding to them.
                _detailsViewModel.Reset();

                var model = (ClassCourseAnswerDurationModel) cmd.Model;

                // The average is assigned even when the list below turns out empty.
                _detailsViewModel.AveDuration = model.AveDuration;

                var ilist = model.AnswerStatiList;

                if (ilist == null || ilist.Count == 0)
                {
                    if (Visibility == Visibility.Visible)
                    {
                        ToastMessage("暂无作答时长统计信息数据信息.");
                    }
                }
                else
                {
                    _detailsViewModel.Add(ilist);
                }
            }
            catch (System.Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            ShowAnswerDurationTotalInfoGrid(state == LoadState.Complete);
            AnswerDurationTotalLoadWaiting.State = state;
        }
    }
}
