/*
 * Fetches answer-time statistics for one class and course pair and displays them. Config stores
 * the ids and starts a load, which sets the Loading state and posts a command. The handler
 * notifies the incremental viewer, then switches to Repeat on failure. On success it switches to
 * Complete and refills the view model from the returned list. Toasts appear only while the control
 * is Visible, and exceptions in the handler are logged and not rethrown.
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
    ///     Interaction logic for AnswerTimeTotalControl.xaml
    /// </summary>
    public partial class AnswerTimeTotalControl
    {
        /// <summary>
        /// Both ids are kept so that any later load reuses the same pair.
        /// </summary>
        private int _classId;
        private int _courseId;

        public AnswerTimeTotalControl()
        {
            InitializeComponent();
            AnswerTimeTotalGrid.DataContext = _detailsViewModel;
        }

        public void Config(int classId, int courseId)
        {
            _classId = classId;
            _courseId = courseId;
            OnTryLoadAnswerTimeTotal();
        }

        private void OnTryLoadAnswerTimeTotal()
        {
            ShowLoadStateLayout(LoadState.Loading);
            PostNewAnswerTimeTotalCommand(_classId, _courseId);
        }

        private readonly AnswerTimeViewModel _detailsViewModel = new AnswerTimeViewModel();

        private void ShowAnswerTimeTotalInfoGrid(bool visible)
        {
            AnswerTimeTotalInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void PostNewAnswerTimeTotalCommand(int classId, int courseId)
        {
            var cmd = new CommandOfGetClassCourseAnswerTimeListOfMyClassInTeacher
            {
                UriParam = new ClassCourseDetailsParams
                {
                    ClassId = classId,
                    CourseId = courseId
                }
            };
            cmd.NotifyResult += AnswerTimeTotal_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// The viewer is notified before branching, so it sees failed loads too.
        /// </summary>
        private void AnswerTimeTotal_NotifyResult(Command cmd)
        {
            try
            {
                AnswerTimeIncrementalViewer.Notify(cmd.LoadResult);

                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(LoadState.Repeat);

                    // No toast is shown while the control is not Visible.
                    if (Visibility == Visibility.Visible)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    return;
                }

                ShowLoadStateLayout(LoadState.Complete);
                // Resetting first makes each successful load replace the earlier rows.
                _detailsViewModel.Reset();

                // Here the model is the list itself, with no average field. A null Model casts to
                // null and takes the empty branch.
                var ilist = (System.Collections.Generic.IList<ClassCourseWatchModel>) cmd.Model;

                if (ilist == null || ilist.Count == 0)
                {
                    if (Visibility == Visibility.Visible)
                    {
                        ToastMessage("暂无作答时间统计信息数据信息.");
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
            ShowAnswerTimeTotalInfoGrid(state == LoadState.Complete);
            AnswerTimeTotalLoadWaiting.State = state;
        }
    }
}
