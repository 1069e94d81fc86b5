/*
 * Shows a modal dialog where a teacher picks classes to publish a course to, optionally filtered
 * by school, stage and grade, and returns the choice as a ClassListResult. Show builds the window,
 * fills the filter list boxes through ConfigQuery and then blocks in ShowDialog. When the window
 * becomes visible it starts a business command, and that command's NotifyResult callback fills the
 * shared list view model and reselects classes the caller passed in. The filter view writes its
 * selections into the result's ids and reloads the list. A _userSet flag keeps the all-select
 * check box in step with the selection without running select-all or unselect-all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    /// <summary>
    /// 班级列表.
    /// </summary>
    public partial class ClassPublishListWindow
    {
        /// <summary>
        /// Static, so every window of this type shares one view model instance. Each constructor
        /// binds ClassListBox to it, and it is Reset each time a window becomes visible, before the
        /// load fills it again.
        /// </summary>
        private readonly static CanPublishClassListViewModel ListViewModel = new CanPublishClassListViewModel();

        private CourseSourceType _sourceType;

        private string _guid;

        private int _courseId;

        /// <summary>
        /// Classes the caller already chose, read as ClassInfosViewModel items. After each load,
        /// the loaded classes with a matching Id are selected again.
        /// </summary>
        private IList _list;

        /// <summary>
        /// Holds the current filter ids, which the query view overwrites, and the Cancel flag.
        /// After the dialog closes it also holds the selected classes.
        /// </summary>
        private ClassListResult _classListResult;

        /// <summary>
        /// True only while SetAllSelectCheckBoxChecked changes the check box, so the box's Checked
        /// and Unchecked handlers can tell a code change from a user click.
        /// </summary>
        private bool _userSet;

        public ClassPublishListWindow()
        {
            InitializeComponent();

            ClassListBox.DataContext = ListViewModel;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        public static ClassListResult Show(CourseSourceType type, string guid, int courseId, IList list, int schoolId, int stageId, int gradeId)
        {
            try
            {
                var wnd = new ClassPublishListWindow
                {
                    Owner = Application.Current.MainWindow,
                    _sourceType = type,
                    _guid = guid,
                    _courseId = courseId,
                    _list = list,
                    _classListResult = new ClassListResult(){SchoolId = schoolId, StageId = stageId, GradeId = gradeId}
                };
                // Runs before ShowDialog so the filter list boxes already show the caller's
                // school, stage and grade when the window appears. The class list itself loads
                // later, from RadWindow_IsVisibleChanged.
                wnd.ConfigQuery(schoolId, stageId, gradeId);

                wnd.ShowDialog();

                // ShowDialog has returned, so the selection is final. OnCancel cleared it, which
                // leaves Items empty on cancel. Closing the window any other way keeps Cancel at
                // its default false and returns whatever is selected.
                foreach (var item in wnd.ClassListBox.SelectedItems)
                {
                    wnd._classListResult.Items.Add(item as ClassInfosViewModel);
                }
                return wnd._classListResult;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                // Any exception while building or showing the window is toasted and logged, and
                // the caller gets a cancelled result with no items.
                return new ClassListResult() {Cancel = true};
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            _classListResult.Cancel = false;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Clearing the selection here means Show copies no items into the result.
            ClassListBox.SelectedItems.Clear();
            _classListResult.Cancel = true;
            Close();
        }

        public event SelectedClassListEventHandle SelectedClassList;

        protected virtual void OnSelectedClass(IList items)
        {
            var handler = SelectedClassList;
            if (handler != null) handler(items);
        }

        private void RadWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to visible starts a load; hiding the window does nothing.
            if (!(bool) e.NewValue) return;
            ListViewModel.Reset();
            ShowLoadStateLayout(LoadState.Loading);
            LoadShoolClassList();
        }

        private void LoadShoolClassList()
        {
            PostNewClassListCommand(_sourceType, _guid, _courseId, _classListResult.SchoolId, _classListResult.StageId,
                _classListResult.GradeId);
        }

        private void ShowClassList(bool visible)
        {
            ClassListBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowClassListWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                ClassListLoadingWaiting.SetLayoutState(loading.Value);
            }
            ClassListLoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowClassList(false);
                    ShowClassListWaiting(true, true);
                    break;
                case LoadState.Failed:
                    ShowClassList(false);
                    ShowClassListWaiting(true, false);
                    break;
                case LoadState.Success:
                    ShowClassList(true);
                    ShowClassListWaiting(false);
                    break;
            }
        }

        private void OnTryLoadClassList()
        {
            ShowLoadStateLayout(LoadState.Loading);
            LoadShoolClassList();
        }

        private void PostNewClassListCommand(CourseSourceType type, string guid, int courseId, int schoolId, int stageId,
            int gradeId)
        {
            // Resource courses use one command and every other source type uses the guid-based
            // command. Both carry the same parameters and report back through cmd_NotifyResult.
            var cmd = type == CourseSourceType.Resource ? (Command) new CommandOfSchoolClassListInTeacher() : new CommandOfSchoolClassListByGuidInTeacher();
            cmd.UriParam = new SchoolClassListParam
            {
                TeacherId = App.UserConfigInfos().Id,
                Guid = guid,
                CourseId = courseId,
                SchoolId = schoolId,
                StageId = stageId,
                GradeId = gradeId,
            };
            // Each load creates a new command and subscription, so every reload gets its own
            // callback.
            cmd.NotifyResult += cmd_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void cmd_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // On a lost connection the dialog closes at once, with Cancel unchanged and
                // nothing selected. Any other failure shows the failed layout and the command's
                // error text.
                if (cmd.Disconnected)
                {
                    Close();
                }
                else
                {
                    ShowLoadStateLayout(LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                }
            }
            else
            {
                // The success layout is shown even for an empty result, so the user sees an empty
                // list with a toast rather than the waiting layout.
                ShowLoadStateLayout(LoadState.Success);
                var list = (IList<PublishClassListModel>) cmd.Model;
                if (list == null || list.Count == 0)
                {
                    ToastMessage("暂无发布班级列表.");
                    return;
                }
                foreach (var model in list)
                {
                    ListViewModel.Items.Add(new ClassInfosViewModel()
                    {
                        Id = model.Id,
                        Name = model.Name,
                        SchoolName = model.SchoolName,
                        SchoolStageName = model.SchoolStageName,
                        GradeName = model.GradeName,
                    });
                }

                // Starts from no selection, so only classes matched against _list below end up
                // selected.
                ClassListBox.SelectedItems.Clear();

                if (_list != null)
                {
                    // Each passed-in class selects at most one loaded class, because the break
                    // stops after the first Id match. For example, if _list holds ids 3 and 8 and
                    // the load returns 3, 5 and 8, classes 3 and 8 end up selected.
                    foreach (var info in _list.Cast<ClassInfosViewModel>())
                    {
                        foreach (var classInfosViewModel in ListViewModel.Items.Where(t1 => info.Id == t1.Id))
                        {
                            ClassListBox.SelectedItems.Add(classInfosViewModel);
                            break;
                        }
                    }
                }


                // Each Add above raises ClassListBox_OnSelectionChanged, which already syncs the
                // box; this final call decides its state instead. It compares the size of _list,
                // not the number of matches, with the loaded count, so three passed classes
                // against three loaded ones checks the box.
                if (_list == null || _list.Count != ListViewModel.Items.Count)
                {
                    SetAllSelectCheckBoxChecked(false);
                }
                else
                {
                    SetAllSelectCheckBoxChecked(true);
                }
            }
        }

        /// <summary>
        /// Each filter list starts with an entry of Id 0 named "全部", followed by the shared school,
        /// stage or grade list. The entry whose Id equals the passed id is selected, and if several
        /// match the last one wins because the loop does not stop. When the shared data is null the
        /// list boxes get no items. Errors are only logged.
        /// </summary>
        private void ConfigQuery(int schoolId, int stageId, int gradeId)
        {
            try
            {
                var schoolList = new List<SchoolModel>() {new SchoolModel() {Id = 0, Name = "全部"}};
                var stageList = new List<SchoolStageModel>() {new SchoolStageModel() {Id = 0, Name = "全部"}};
                var gradeList = new List<GradeModel>() { new GradeModel() { Id = 0, Name = "全部" } };
                var stageGradeSubject = PublicBusiness.SchoolStageGradeSubjectList;
                if (stageGradeSubject != null)
                {
                    if (stageGradeSubject.SchoolList != null)
                    {
                        schoolList.AddRange(stageGradeSubject.SchoolList);
                    }
                    SchoolListBox.ItemsSource = schoolList;
                    foreach (var temp in schoolList)
                    {
                        if (temp.Id == schoolId)
                        {
                            SchoolListBox.SelectedItem = temp;
                        }
                    }

                    if (stageGradeSubject.SchoolStageList != null)
                    {
                        stageList.AddRange(stageGradeSubject.SchoolStageList);
                    }
                    StageListBox.ItemsSource = stageList;
                    foreach (var tempStage in stageList)
                    {
                        if (tempStage.Id == stageId)
                        {
                            StageListBox.SelectedItem = tempStage;
                        }
                    }

                    if (stageGradeSubject.GradeList != null)
                    {
                        gradeList.AddRange(stageGradeSubject.GradeList);
                    }
                    GradeListBox.ItemsSource = gradeList;
                    foreach (var tempGrade in gradeList)
                    {
                        if (tempGrade.Id == gradeId)
                        {
                            GradeListBox.SelectedItem = tempGrade;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message);
        }


        private void OnQuery(object sender, RoutedEventArgs e)
        {
            // Swaps the class list for the filter view and hides the all-select box along with the
            // list.
            QueryButton.Visibility = Visibility.Hidden;
            BackButton.Visibility = Visibility.Visible;
            OkQueryButton.Visibility = Visibility.Visible;

            ClassListGrid.Visibility = Visibility.Hidden;
            QueryGrid.Visibility = Visibility.Visible;
            AllSelectCheckBox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns to the class list without changing the filter ids or reloading, so choices made
        /// in the filter view stay only on screen.
        /// </summary>
        private void OnBackQuery (object sender, RoutedEventArgs e)
        {
            QueryButton.Visibility = Visibility.Visible;
            BackButton.Visibility = Visibility.Hidden;
            OkQueryButton.Visibility = Visibility.Hidden;

            ClassListGrid.Visibility = Visibility.Visible;
            QueryGrid.Visibility = Visibility.Hidden;
            AllSelectCheckBox.Visibility = Visibility.Visible;
        }

        private void OnOkQuery(object sender, RoutedEventArgs e)
        {
            QueryButton.Visibility = Visibility.Visible;
            BackButton.Visibility = Visibility.Hidden;
            OkQueryButton.Visibility = Visibility.Hidden;

            ClassListGrid.Visibility = Visibility.Visible;
            QueryGrid.Visibility = Visibility.Hidden;
            AllSelectCheckBox.Visibility = Visibility.Visible;
            // The box is unchecked before the reload. Its Unchecked handler runs UnselectAll on
            // the list that is about to be refilled.
            AllSelectCheckBox.IsChecked = false;
            ListViewModel.Reset();
            ShowLoadStateLayout(LoadState.Loading);

            // Each id changes only when its list box has a selection; otherwise the previous id
            // stays in the query.
            var school = (SchoolModel)SchoolListBox.SelectedItem;
            if (school != null)
            {
                _classListResult.SchoolId = school.Id;
            }

            var schoolStage = (SchoolStageModel)StageListBox.SelectedItem;
            if (schoolStage != null)
            {
                _classListResult.StageId = schoolStage.Id;
            }

            var grade = (GradeModel)GradeListBox.SelectedItem;
            if (grade != null)
            {
                _classListResult.GradeId = grade.Id;
            }

            LoadShoolClassList();
        }

        private void SchoolListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void StageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ClassListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = ClassListBox.SelectedItems;
            // Keeps the all-select box checked exactly when every loaded item is selected.
            if (list == null || list.Count != ListViewModel.Items.Count)
            {
                SetAllSelectCheckBoxChecked(false);
            }
            else
            {
                SetAllSelectCheckBoxChecked(true);
            }
        }

        /// <summary>
        /// Wrapping the change in _userSet stops the Checked and Unchecked handlers from acting.
        /// For example, with five classes all selected, deselecting one calls this with false;
        /// without the flag the Unchecked handler would run UnselectAll and drop the other four.
        /// </summary>
        public void SetAllSelectCheckBoxChecked(bool isChecked)
        {
            _userSet = true;
            AllSelectCheckBox.IsChecked = isChecked;
            _userSet = false;
        }

        private void AllSelectCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            if (_userSet)
            {
                return;
            }
            // Reached only from a user click, since code changes to the box set _userSet first.
            ClassListBox.SelectAll();
        }

        private void AllSelectCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (_userSet)
            {
                return;
            }
            ClassListBox.UnselectAll();
        }
    }

    /// <summary>
    /// 班级选择结果.
    /// </summary>
    public class ClassListResult
    {
        /// <summary>
        /// 是否选择取消。
        /// </summary>
        public bool Cancel { get; set; }

        public int SchoolId { get; set; }

        public int StageId { get; set; }

        public int GradeId { get; set; }

        /// <summary>
        /// 选中的班级。
        /// </summary>
        public IList<ClassInfosViewModel> Items = new List<ClassInfosViewModel>();
    }
}
