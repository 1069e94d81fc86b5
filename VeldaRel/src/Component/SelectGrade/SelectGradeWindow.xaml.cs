using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.SelectGrade;

namespace VeldaRel.Component.SelectGrade
{
    /// <summary>
    /// 学生进入班级前选择年级：列出班级的年级，确认后保存到服务器。
    /// </summary>
    public partial class SelectGradeWindow
    {
        private readonly SelectGradeViewModel _viewModel;

        /// <summary>
        /// True only after the chosen grade has been saved.
        /// </summary>
        private bool _ret;

        public SelectGradeWindow(SelectGradeViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            // Grades load asynchronously. The list stays empty until GetGrade_NotifyResult fills
            // it, and after a failure it stays empty with a toast.
            PostNewGetGradeCommand();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void PostNewGetGradeCommand()
        {
            var cmd = new CommandOfGetGradeByClassIdInStudent { UriParam = _viewModel.ClassId };
            cmd.NotifyResult += GetGrade_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetGrade_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                this.Toast(cmd.GetErrorMessage());
                return;
            }
            // Model must be an IList<GradeModel>; any other type throws here.
            GradeListBox.ItemsSource = (IList<GradeModel>)cmd.Model;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            var grade = (GradeModel)GradeListBox.SelectedItem;
            if (grade == null)
            {
                this.Toast("请选择年级");
                return;
            }
            // Saving needs confirmation in the tips window; declining leaves this window open with
            // nothing sent.
            if (!SelectGradeTipsWindow.Show(this, grade)) return;

            // Disabled while the save is in flight, so OK can't send it twice; it is re-enabled on
            // any result.
            IsEnabled = false;
            var cmd = new CommandOfUpdateGradeListForPermission
            {
                UriParam = new UpdateGradeParams
                {
                    ClassId = _viewModel.ClassId,
                    StudentId = UserConfigInfos.Instance().Id,
                    GradeId = grade.Id
                }
            };
            cmd.NotifyResult += UpdateGrade_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void UpdateGrade_NotifyResult(Command cmd)
        {
            IsEnabled = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                this.Toast(cmd.GetErrorMessage());
                return;
            }
            // Set before Close so that Show returns true.
            _ret = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Modal. Returns true only when a grade was chosen and saved.
        /// </summary>
        public static bool Show(Window owner, SelectGradeViewModel viewModel)
        {
            var w = new SelectGradeWindow(viewModel) { Owner = owner };
            w.ShowDialog();
            // Cancel, closing the window, or a failed save leaves _ret false.
            return w._ret;
        }
    }
}
