/*
 * Loads and lists the members of one class. Config stores the class id, switches the layout to
 * Loading and posts a members command. The result handler either switches to Repeat and shows the
 * error as a toast, or switches to Complete and refills the view model with member nicknames.
 * Retry posts the command again for the stored id. Going back clears the list and raises Complete,
 * which ClassControl uses to remove this control.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Class;
using VeldaRel.Views.Common.Notice;

namespace VeldaRel.Views.Teacher.MyClass.Class
{
    /// <summary>
    ///     Interaction logic for ClassMembersControl.xaml
    /// </summary>
    public partial class ClassMembersControl
    {
        public ClassMembersControl()
        {
            InitializeComponent();

            MembersListBox.DataContext = _detailsViewModel;
        }

        /// <summary>
        /// The id is stored so that a retry can reload the same class.
        /// </summary>
        private int _id;

        public void Config(int id)
        {
            ((App)Application.Current).DoResetScrollViewerPos();

            _id = id;
            ShowLoadStateLayout(LoadState.Loading);
            PostNewClassMembersCommand(id);
        }

        private readonly ClassMembersInTeacherViewModel _detailsViewModel = new ClassMembersInTeacherViewModel();

        private void ShowMemberListBox(bool visible)
        {
            MembersListBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The member list is visible only in the Complete state. The Loading and Repeat states
        /// hide it and leave the waiting indicator in charge.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            ShowMemberListBox(state == LoadState.Complete);
            LoadWaiting.State = state;
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            OnGoback();
        }

        /// <summary>
        /// Every load builds a new command and attaches the handler to that command only.
        /// </summary>
        private void PostNewClassMembersCommand(int classId)
        {
            var cmd = new CommandOfClassMembersOfMyClassInTeacher
            {
                UriParam = classId
            };
            cmd.NotifyResult += cmd_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void cmd_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ShowLoadStateLayout(LoadState.Repeat);
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // Resetting after switching to Complete makes each load replace the items instead of
            // appending to them.
            ShowLoadStateLayout(LoadState.Complete);
            _detailsViewModel.Reset();

            // A null Model casts to null and takes the empty branch below, which shows a toast.
            var ilist = (System.Collections.Generic.List<StudentListModel>) cmd.Model;

            if (ilist == null || ilist.Count == 0)
            {
                ToastMessage("暂无班级成员.");
            }
            else
            {
                // Only the nickname of each student is copied into the display items.
                var array = ilist.Select(t => new MemberInfos { Name = t.NickName });
                foreach (var info in array)
                {
                    _detailsViewModel.Items.Add(info);
                }
            }
        }

        private void LoadImageWaiting_OnTryLoad()
        {
            ShowLoadStateLayout(LoadState.Loading);
            PostNewClassMembersCommand(_id);
        }

        private void ToastMessage(string message)
        {
            // The toast is anchored to RightGrid rather than the default host.
            Toaster.Toast(message, RightGrid);
        }

        private void OnGoback()
        {
            _detailsViewModel.Reset();

            ((App)Application.Current).DoResetScrollViewerPos();

            OnComplete();
        }

        public event CompleteEventHandle Complete;

        /// <summary>
        /// Copying the delegate to a local avoids a race where the last handler unsubscribes
        /// between the null check and the call.
        /// </summary>
        protected virtual void OnComplete()
        {
            CompleteEventHandle handle = Complete;
            if (handle != null) handle();
        }
    }
}
