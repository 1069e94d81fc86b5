/*
 * Loads and shows the member list of one class for a teacher. Config stores the class id, switches
 * to the loading layout and starts an asynchronous business command. The command's result callback
 * either shows the failed layout with a toast, or fills the view model's Items with one entry per
 * returned student nickname. The retry handler posts the command again with the stored id. Each
 * go-back handler clears the list, resets the app's scroll position and raises Complete.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Pages.Common;
using VeldaRel.Waiting;

namespace VeldaRel.Pages.Teacher.MyClass
{
    public partial class ClassMembersControl
    {
        /// <summary>
        /// Bound to MembersListBox in the constructor; filled by the result callback and cleared
        /// both there and in OnGoback.
        /// </summary>
        private readonly ClassMembersInTeacherViewModel _detailsViewModel = new ClassMembersInTeacherViewModel();
        /// <summary>
        /// Stays -1 until Config runs; the retry handler reposts with whatever value is stored
        /// here.
        /// </summary>
        private int _id = -1;

        public ClassMembersControl()
        {
            InitializeComponent();
            MembersListBox.DataContext = _detailsViewModel;
        }

        public void Config(int id)
        {
            App app = Application.Current as App;
            app.DoResetScrollViewerPos();
            _id = id;
            ShowLoadStateLayout(LoadState.Loading);
            // The result arrives later through cmd_NotifyResult, so the layout stays in Loading
            // until then.
            PostNewClassMembersCommand(id);
        }

        private void ShowMemberListBox(bool visible)
        {
            MembersListBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLoadWaiting(bool visible, bool? loading = null)
        {
            // Passing null leaves the waiting control's layout state as it is, which the Success
            // case uses when it only hides the control.
            if (loading.HasValue)
            {
                LoadWaiting.SetLayoutState(loading.Value);
            }
            LoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowMemberListBox(false);
                    ShowLoadWaiting(true, true);
                    break;
                case LoadState.Failed:
                    ShowMemberListBox(false);
                    ShowLoadWaiting(true, false);
                    break;
                case LoadState.Success:
                    ShowMemberListBox(true);
                    ShowLoadWaiting(false);
                    break;
            }
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            CompleteEventHandle handle = Complete;
            if (handle != null) handle();
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            OnGoback();
        }

        private void PostNewClassMembersCommand(int classId)
        {
            var cmd = new CommandOfClassMembersOfMyClassInTeacher
                      {
                          UriParam = classId,
                      };
            cmd.NotifyResult += cmd_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void cmd_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ShowLoadStateLayout(LoadState.Failed);
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                ShowLoadStateLayout(LoadState.Success);
                // Clearing before adding makes a reload replace the earlier members instead of
                // appending: three members followed by a reload that returns two leaves two.
                _detailsViewModel.Reset();
                // An explicit cast lets a null Model through to the check below, but a Model of
                // any other type throws here.
                var models = (System.Collections.Generic.List<Business.Model.StudentListModel>)cmd.Model;
                if (models == null || models.Count == 0)
                {
                    ToastMessage("暂无班级成员.");
                }
                else
                {
                    // Only NickName is copied into each MemberInfos entry.
                    foreach (MemberInfos m in models.Select(t => new MemberInfos
                                                                 {
                                                                     Name = t.NickName,
                                                                 }))
                    {
                        _detailsViewModel.Items.Add(m);
                    }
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
            Toaster.Toast(message, RightGrid, false, 0, 0,
                                        System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        private void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnGoback();
        }

        private void UIElement_OnStylusUp(object sender, StylusEventArgs e)
        {
            OnGoback();
        }

        private void OnGoback()
        {
            // Clearing the list here means the next Config starts from an empty list.
            _detailsViewModel.Reset();
            App app = Application.Current as App;
            app.DoResetScrollViewerPos();
            // Complete is raised only after the cleanup, so the host receives an already reset
            // control.
            OnComplete();
        }
    }
}
