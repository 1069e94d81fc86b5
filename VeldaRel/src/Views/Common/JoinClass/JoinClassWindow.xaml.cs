/*
 * Dialog that joins the current user to a class by numeric class id, and reports through Show
 * whether the join succeeded. Students submit the id and the join request is posted at once.
 * Teachers first fetch the class's subjects, then pass through a subject-display stage and an
 * optional subject-selection stage, and only then post the join with the chosen subject ids. The
 * stages are switched by toggling the visibility of ClassIdGrid, SubjectShowGrid and
 * SubjectSelectGrid, and OnCancel reads that visibility to step back one stage. Each server
 * request shows the Waiting overlay and disables hit testing until its NotifyResult handler runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Account;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.Views.Common.JoinClass
{
    /// <summary>
    /// JoinClassWindow.xaml 的交互逻辑
    /// </summary>
    public partial class JoinClassWindow : Window
    {
        /// <summary>
        /// Value returned by Show; set true only in the success branch of
        /// AddClassTeaStu_NotifyResult, and set false when the user cancels from the class id
        /// stage.
        /// </summary>
        private bool _suc;

        /// <summary>
        /// Class id parsed in OnNext, kept so that the teacher's later OnJoinClass posts to the
        /// same class.
        /// </summary>
        private int _classId;

        public JoinClassWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DragMove only works while the left button is held, so it is called from the button-down
        /// handler to let the user drag the window.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Teachers must pick at least one subject before leaving the selection stage.
            var subjects = SubjectListBox.SelectedItems;
            if (subjects == null || subjects.Count == 0)
            {
                ToastMessage("请选择科目");
                return;
            }
            OkButton.Visibility = Visibility.Collapsed;
            SubjectSelectGrid.Visibility = Visibility.Collapsed;
            SubjectShowGrid.Visibility = Visibility.Visible;
            // Copies the selections into new items with CanCancel true, so removing one from
            // SelectedSubjectListBox leaves SubjectListBox's own items untouched.
            var list = subjects.Cast<object>().Select(t => t as JoinSubjectItem).Select(item => new JoinSubjectItem()
                {
                    CanCancel = true,
                    Id = item.Id,
                    Name = item.Name
                }).ToList();
            SelectedSubjectListBox.ItemsSource = list;
            SelectedSubjectListBox.Visibility = Visibility.Visible;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Steps back one stage based on which grid is visible: from id entry it closes with no
            // join, from subject display it clears both lists and returns to id entry, and from
            // selection it returns to the display without applying the selection.
            if (ClassIdGrid.Visibility == Visibility.Visible)
            {
                _suc = false;
                Close();
            }
            else if (SubjectShowGrid.Visibility == Visibility.Visible)
            {
                SelectedSubjectListBox.ItemsSource = null;
                SubjectListBox.ItemsSource = null;
                SubjectShowGrid.Visibility = Visibility.Collapsed;
                ClassIdGrid.Visibility = Visibility.Visible;
            }
            else
            {
                SubjectShowGrid.Visibility = Visibility.Visible;
                SubjectSelectGrid.Visibility = Visibility.Collapsed;
                OkButton.Visibility = Visibility.Collapsed;
            }
        }

        private void OnSubmit(object sender, RoutedEventArgs e)
        {
            OnNext();
        }

        private void OnJoinClass(object sender, RoutedEventArgs e)
        {
            // Subject ids come from whatever SelectedSubjectListBox currently shows; an empty list
            // sends null, the same as the student path.
            var items = SelectedSubjectListBox.Items;
            List<int> subjectIdList = null;
            if (items != null && items.Count > 0)
            {
                subjectIdList = items.Cast<JoinSubjectItem>().Select(item => item.Id).ToList();
            }
            PostNewAddClassTeaStuCommand(_classId, UserConfigInfos.Instance().UserType, subjectIdList);
        }

        private void ClassIdTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OnNext();
            }
        }

        /// <summary>
        /// Shared by the submit button and the Enter key; for example " 1024 " trims to 1024, while
        /// "12a" fails TryParse and only shows a toast.
        /// </summary>
        private void OnNext()
        {
            var text = ClassIdTextBox.Text.Trim();
            int classId;
            if (!Int32.TryParse(text, out classId))
            {
                ToastMessage("非法的班级编号。");
                return;
            }
            _classId = classId;
            if (UserConfigInfos.Instance().UserType == UserType.Teacher)
            {
                PostNewGetTeacherSubjectByClassOrTeacherCommand(classId);
            }
            else
            {
                PostNewAddClassTeaStuCommand(classId, UserConfigInfos.Instance().UserType, null);
            }
        }

        private void PostNewAddClassTeaStuCommand(int classId, UserType type, IList<int> subjectIdList)
        {
            // The overlay and disabled hit testing keep the user from clicking again until
            // AddClassTeaStu_NotifyResult restores them.
            Waiting.Visibility = Visibility.Visible;
            IsHitTestVisible = false;
            var cmd = new CommandOfAddClassTeaStu()
            {
                DeliveryParam = new JoinClassParams()
                {
                    ClassId = classId,
                    ApplyerId = UserConfigInfos.Instance().Id,
                    StuOrTeaSubIds = subjectIdList == null ? null : string.Join(",", subjectIdList),
                    UserType = (int)type
                }
            };
            cmd.NotifyResult += AddClassTeaStu_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void AddClassTeaStu_NotifyResult(Business.Cmd.Command cmd)
        {
            Waiting.Visibility = Visibility.Collapsed;
            IsHitTestVisible = true;
            // A disconnected failure closes the dialog with _suc still false; any other failure
            // keeps it open and shows the error so the user can retry.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    Close();
                }
                else
                    Toaster.Toast(this, cmd.GetErrorMessage());
            }
            else
            {
                _suc = true;
                if (UserConfigInfos.Instance().UserType == UserType.Teacher)
                {
                    // For teachers the response model's StageList replaces
                    // PublicBusiness.StageGradeSubjectLinkageList.
                    var model = cmd.Model as JoinClassModel;
                    if (model != null)
                    {
                        PublicBusiness.StageGradeSubjectLinkageList = model.StageList;
                    }
                }
                Close();
                // Uses the overload without this window as target because the window has just
                // closed; the command's message text is shown on success as well.
                Toaster.Toast(cmd.GetErrorMessage());
            }
        }

        private void PostNewGetTeacherSubjectByClassOrTeacherCommand(int classId)
        {
            Waiting.Visibility = Visibility.Visible;
            IsHitTestVisible = false;
            var cmd = new CommandOfGetTeacherSubjectByClassOrTeacher()
            {
                UriParam = new SubjectInfoInClassParams()
                {
                    ClassId = classId,
                    TeacherId = UserConfigInfos.Instance().Id
                }
            };
            cmd.NotifyResult += GetTeacherSubjectByClassOrTeacher_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetTeacherSubjectByClassOrTeacher_NotifyResult(Business.Cmd.Command cmd)
        {
            Waiting.Visibility = Visibility.Collapsed;
            IsHitTestVisible = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    Close();
                }
                else
                    ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // The id grid is swapped out before the model check, so a null model leaves the
                // dialog on an empty subject stage.
                ClassIdGrid.Visibility = Visibility.Collapsed;
                SubjectShowGrid.Visibility = Visibility.Visible;
                var subjectList = cmd.Model as TeacherSubjectListModel;
                if (subjectList == null)
                {
                    return;
                }
                // When IsDefaultOpen is 2, the returned subjects go straight into the selected
                // list with CanCancel false, the set-subject and Ok buttons are hidden and a hint
                // is shown. Any other value fills SubjectListBox so the teacher can choose.
                if (subjectList.IsDefaultOpen == 2)
                {
                    var list = subjectList.TeacherSubjectList.Select(t => new JoinSubjectItem()
                    {
                        CanCancel = false,
                        Id = t.Id,
                        Name = t.Name
                    }).ToList();

                    SelectedSubjectListBox.ItemsSource = list;
                    SelectedSubjectListBox.Visibility = Visibility.Visible;

                    SetSubjectButton.Visibility = Visibility.Collapsed;
                    HintTextBlock.Visibility = Visibility.Visible;

                    OkButton.Visibility = Visibility.Collapsed;

                }
                else
                {
                    var list = subjectList.TeacherSubjectList.Select(t => new JoinSubjectItem()
                    {
                        CanCancel = true,
                        Id = t.Id,
                        Name = t.Name
                    }).ToList();

                    SubjectListBox.ItemsSource = list;
                    SelectedSubjectListBox.Visibility = Visibility.Collapsed;

                    SetSubjectButton.Visibility = Visibility.Visible;
                    HintTextBlock.Visibility = Visibility.Collapsed;

                }
            }
        }

        private void ToastMessage(string str)
        {
            Toaster.Toast(this, str, false, 0D, 30D);
        }

        /// <summary>
        /// Opens the selection stage starting from an empty selection each time.
        /// </summary>
        private void OnSetSubjectList(object sender, RoutedEventArgs e)
        {
            SubjectSelectGrid.Visibility = Visibility.Visible;
            SubjectShowGrid.Visibility = Visibility.Collapsed;
            OkButton.Visibility = Visibility.Visible;
            SubjectListBox.UnselectAll();
        }

        /// <summary>
        /// True only while SubjectListBox_OnSelectionChanged sets the all-select box in code, so
        /// the Checked/Unchecked handlers ignore that change. Without it, deselecting one of four
        /// subjects would uncheck the box, and UnselectAll would then clear the other three.
        /// </summary>
        private bool _userSet;
        private void AllSelectCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            if (_userSet)
            {
                return;
            }
            SubjectListBox.SelectAll();
        }

        private void AllSelectCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (_userSet)
            {
                return;
            }
            SubjectListBox.UnselectAll();
        }

        private void SubjectListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SubjectListBox.Items == null)
            {
                return;
            }
            int selecredCount = SubjectListBox.SelectedItems.Count;
            int listCount = SubjectListBox.Items.Count;
            _userSet = true;
            // For example, 4 of 4 selected checks the box, while 3 of 4 unchecks it.
            AllSelectCheckBox.IsChecked = selecredCount == listCount;
            _userSet = false;
        }

        private void OnRemoveSubject(object sender, RoutedEventArgs e)
        {
            // Each remove button carries its subject in Tag.
            var item = ((Button)sender).Tag as JoinSubjectItem;
            if (item == null)
            {
                return;
            }
            // ItemsSource is set in this class to a List<JoinSubjectItem>, which raises no change
            // notice, so the source is cleared and reassigned to refresh the view.
            var list = SelectedSubjectListBox.ItemsSource as IList<JoinSubjectItem>;
            list.Remove(item);
            SelectedSubjectListBox.ItemsSource = null;
            SelectedSubjectListBox.ItemsSource = list;
        }

        public static bool Show()
        {
            try
            {
                var window = new JoinClassWindow()
                {
                    Owner = Application.Current.MainWindow
                };
                if (UserConfigInfos.Instance().UserType == UserType.Teacher)
                {
                    // Teachers see a next-step label because for them submitting only fetches
                    // subjects.
                    window.SubmitButton.Content = "下一步";
                }
                window.ShowDialog();
                return window._suc;
            }
            catch (Exception e)
            {
                // Any exception while building or running the dialog is toasted, logged and
                // reported as not joined.
                Toaster.Toast("出现异常：" + e.Message);
                Log.LogHelper.WriteException(e);
                return false;
            }
        }
    }
}
