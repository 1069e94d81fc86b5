/*
 * Runs a modal dialog for choosing the classes a course is published to. The static Show opens it,
 * and each time the window becomes visible it sends a business command for the classes on offer,
 * then pre-selects the ids it was given. ClassListResult carries the school, stage and grade
 * filters in, and the chosen classes and a cancel flag out; after ShowDialog returns, Show copies
 * whatever ClassListBox still has selected. A query mode swaps the list for school and stage
 * filter boxes filled by a second command, and confirming it reloads the list with the new
 * filters. The select-all checkbox and the list selection are kept in step through a guard flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.ViewModel.Other;
using DataGrid = System.Windows.Controls.DataGrid;
using Button = System.Windows.Controls.Button;
using Grid = System.Windows.Controls.Grid;


namespace VeldaRel.Views.Teacher.MyCourse.Course
{
    /// <summary>
    /// Carries the filter ids into the dialog and the chosen classes and cancel flag back to the
    /// caller of Show.
    /// </summary>
    public class ClassListResult
    {
        public bool Cancel { get; set; }
        public int SchoolId { get; set; }
        public int StageId { get; set; }
        public int GradeId { get; set; }
        /// <summary>
        /// Starts as an empty list, so a result built anywhere in this file, including the
        /// exception path in Show, has non-null Items.
        /// </summary>
        public IList<ClassInfosViewModel> Items = new List<ClassInfosViewModel>();
    }

    /// <summary>
    /// 发布信息交互逻辑
    /// </summary>
    public partial class ClassPublishListWindow
    {
        // 课程类型
        private CourseSourceType _sourceType;
        // GUID
        private string _guid;
        // 课程ID
        private int _courseId;
        // 已选中的ID列表
        private IList<int> _list;
        /// <summary>
        /// Holds the filters used by every list request; OnOkQuery overwrites SchoolId and StageId,
        /// so the caller gets back the last filters used.
        /// </summary>
        private ClassListResult _classListResult;
        public ClassPublishListWindow()
        {
            InitializeComponent();
            // ListViewModel is static, so every instance of this window shares one list; it is
            // reset each time the window is shown so old classes do not carry over.
            ClassListBox.DataContext = ListViewModel;
        }

        // 可选列表集合
        private static readonly CanPublishClassListViewModel ListViewModel = new CanPublishClassListViewModel();

        private void UIElement_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the window be moved by dragging the element this handler is attached to.
            DragMove();
        }

        // 显示班级选择窗口并返回选择结果
        public static ClassListResult Show(CourseSourceType type, string guid, int courseId,
            IList<int> list,int schoolId, int stageId, int gradeId)
        {
            // Any exception while building, showing or reading the window is toasted and logged,
            // and a cancelled result is returned with zero ids and no items.
            try
            {
                var window = new ClassPublishListWindow
                {
                    Owner = Application.Current.MainWindow,
                    _sourceType = type,
                    _guid = guid,
                    _courseId = courseId,
                    _list = list,
                    _classListResult = new ClassListResult { SchoolId = schoolId, StageId = stageId, GradeId = gradeId }
                };
                window.ShowDialog();
                // The selection is read only after the dialog has closed; OnCancel clears it
                // first, so a cancelled dialog returns no items. The `as` cast adds null for any
                // item that is not a ClassInfosViewModel.
                foreach (var item in window.ClassListBox.SelectedItems)
                {
                    window._classListResult.Items.Add(item as ClassInfosViewModel);
                }
                return window._classListResult;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message, null);
                LogHelper.WriteException(ex);
                return new ClassListResult { Cancel = true };
            }
        }

        // 确定
        private void OnOk(object sender, RoutedEventArgs e)
        {
            _classListResult.Cancel = false;
            Close();
        }

        // 取消
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Emptying the selection is what makes Show's copy loop add nothing on cancel.
            ClassListBox.SelectedItems.Clear();
            _classListResult.Cancel = true;
            Close();
        }

        /// <summary>
        /// 班级选择事件定义
        /// </summary>
        public event SelectedClassListEventHandle SelectedClassList;

        /// <summary>
        /// 调用班级选择事件处理
        /// </summary>
        /// <param name="items">选中项</param>
        protected virtual void OnSelectedClass(IList items)
        {
            // Copying the delegate to a local before the null check keeps the check and the call
            // on the same handler list.
            var handler = SelectedClassList;
            if (handler != null) handler(items);
        }

        // 显示时
        private void RadWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event also fires with false when the window hides or closes; only the change to
            // visible starts a load.
            if (!(bool)e.NewValue)
                return;
            // 重置界面
            ListViewModel.Reset();
            // 显示等待界面
            ShowLoadStateLayout(LoadState.Loading);
            // 读取班级列表
            LoadShoolClassList();
        }

        // 加载班级
        private void LoadShoolClassList()
        {
            // 发送指令
            PostNewClassListCommand(_sourceType, _guid, _courseId, _classListResult.SchoolId, _classListResult.StageId, _classListResult.GradeId);
        }

        // 显示班级列表
        private void ShowClassList(bool visible)
        {
            ClassListBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        // 显示加载布局
        private void ShowLoadStateLayout(LoadState state)
        {
            // The list is shown only in the Complete state; Loading and Repeat hide it and leave
            // ClassListLoadingWaiting to show the state.
            ShowClassList(state == LoadState.Complete);
            ClassListLoadingWaiting.State = state;
        }

        // 班级大厅加载时
        private void OnTryLoadClassList()
        {
            // 显示等待页面
            ShowLoadStateLayout(LoadState.Loading);
            // 发送加载指令
            LoadShoolClassList();
        }

        // 发送命令 - 班级列表
        private void PostNewClassListCommand(CourseSourceType type,string guid,int courseId,int schoolId,int stageId,int gradeId)
        {
            Command cmd;
            // Every source type except Resource uses the by-Guid command, which sends no course
            // id; Resource also sends CourseId.
            if (type != CourseSourceType.Resource)
            {
                cmd = new CommandOfSchoolClassListByGuidInTeacher
                {
                    UriParam = new SchoolClassListParam
                    {
                        TeacherId = UserConfigInfos.Instance().Id,
                        Guid = guid,
                        SchoolId = schoolId,
                        StageId = stageId,
                        GradeId = gradeId
                    }
                };
            }
            else
            {
                cmd = new CommandOfSchoolClassListInTeacher
                {
                    UriParam = new SchoolClassListToSchoolParam
                    {
                        TeacherId = UserConfigInfos.Instance().Id,
                        Guid = guid,
                        CourseId = courseId,
                        SchoolId = schoolId,
                        StageId = stageId,
                        GradeId = gradeId
                    }
                };
            }
            // The answer arrives through NotifyResult; a new command object is created and
            // subscribed for each request.
            cmd.NotifyResult += cmd_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        // 通知命令执行结果
        private void cmd_NotifyResult(Command cmd)
        {
            // A disconnected failure closes the dialog, which returns control to Show; any other
            // failure offers a retry and shows the error.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                    Close();
                else
                {
                    // 显示重试界面
                    ShowLoadStateLayout(LoadState.Repeat);
                    // 发送提示信息
                    ToastMessage(cmd.GetErrorMessage());
                }
            }
            else
            {
                // 显示列表界面
                ShowLoadStateLayout(LoadState.Complete);
                // A direct cast, so a model of any other type throws InvalidCastException.
                var model = (IList<PublishClassListModel>)cmd.Model;
                // 加载班级信息
                if (model == null || model.Count == 0)
                    ToastMessage("暂无发布班级列表.");
                else
                {
                    // ListViewModel.Add fills the list; the selection is then rebuilt from _list,
                    // which must not be null here or the foreach throws.
                    ListViewModel.Add(model);
                    ClassListBox.SelectedItems.Clear();
                    foreach (var id in _list)
                    {
                        // Only the first class with a matching Id is selected, and ids with no
                        // match are skipped; for _list [3, 7] and classes 1, 3, 5, only class 3
                        // ends up selected.
                        foreach (var item in ListViewModel.Items.Where(t1 => id == t1.Id))
                        {
                            ClassListBox.SelectedItems.Add(item);
                            break;
                        }
                    }
                    // Syncs the select-all box after pre-selection; for example, three of three
                    // selected checks it.
                    SetClassListBoxSelectedState();
                }
            }
        }

        // 消息提示
        private void ToastMessage(string message)
        {
            // Scopes the toast to this window, unlike the Toaster.Toast(message, null) calls
            // elsewhere in this file.
            Toaster.Toast(this, message);
        }

        // 查询
        private void OnQuery(object sender, RoutedEventArgs e)
        {
            // Query mode hides the class list and select-all box, shows Back and confirm, then
            // requests the filter options.
            QueryButton.Visibility = Visibility.Collapsed;
            BackButton.Visibility = Visibility.Visible;
            OkQueryButton.Visibility = Visibility.Visible;
            ClassListGrid.Visibility = Visibility.Collapsed;
            QueryGrid.Visibility = Visibility.Visible;
            AllSelectCheckBox.Visibility = Visibility.Collapsed;

            PostNewGetFilterByStudentQuestionCommand(_guid);
        }

        // 返回
        private void OnBackQuery(object sender, RoutedEventArgs e)
        {
            // Back only restores the layout; the filters and the loaded list stay as they were.
            QueryButton.Visibility = Visibility.Visible;
            BackButton.Visibility = Visibility.Collapsed;
            OkQueryButton.Visibility = Visibility.Collapsed;
            ClassListGrid.Visibility = Visibility.Visible;
            QueryGrid.Visibility = Visibility.Collapsed;
            AllSelectCheckBox.Visibility = Visibility.Visible;
        }

        // 确定按钮
        private void OnOkQuery(object sender, RoutedEventArgs e)
        {
            QueryButton.Visibility = Visibility.Visible;
            BackButton.Visibility = Visibility.Collapsed;
            OkQueryButton.Visibility = Visibility.Collapsed;
            ClassListGrid.Visibility = Visibility.Visible;
            QueryGrid.Visibility = Visibility.Collapsed;
            AllSelectCheckBox.Visibility = Visibility.Visible;

            // Set while _userSet is false, so the Unchecked handler runs UnselectAll on the old
            // list before it is reset.
            AllSelectCheckBox.IsChecked = false;

            ListViewModel.Reset();
            ShowLoadStateLayout(LoadState.Loading);

            // A filter id is replaced only when its box has a selection; GradeId always keeps the
            // value passed to Show.
            var school = (SchoolFilterModel)SchoolListBox.SelectedItem;
            if(school!=null)
            {
                _classListResult.SchoolId = school.SchoolId;
            }
            var stage = (StageFilterModel)StageListBox.SelectedItem;
            if(stage!=null)
            {
                _classListResult.StageId = stage.SchoolStageId;
            }
            LoadShoolClassList();
        }

        private void SchoolListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a school moves the stage box back to its first entry.
            StageListBox.SelectedIndex = 0;
        }

        private void StageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        private void ClassListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change, whether by the user, by pre-selection or by SelectAll,
            // re-syncs the select-all box.
            SetClassListBoxSelectedState();
        }

        // 设置选中状态
        private void SetClassListBoxSelectedState()
        {
            var selectedItems = ClassListBox.SelectedItems;
            // The box is checked only when the selected count equals the item count; four of five
            // selected leaves it unchecked.
            SetAllSelectCheckBoxChecked(selectedItems != null && selectedItems.Count == ListViewModel.Items.Count);

        }

        /// <summary>
        /// True only while code sets the checkbox, so the Checked and Unchecked handlers return
        /// early. Without it, unchecking the box after the user deselects one of five classes would
        /// run UnselectAll and drop the other four.
        /// </summary>
        private bool _userSet;
        public void SetAllSelectCheckBoxChecked(bool isChecked)
        {
            _userSet = true;
            AllSelectCheckBox.IsChecked = isChecked;
            _userSet = false;
        }

        private void AllSelectCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            if (_userSet)
                return;
            // Reached only when the user checks the box; SelectAll then raises the list's
            // selection change, which sets the box again under the guard.
            ClassListBox.SelectAll();
        }

        private void AllSelectCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (_userSet)
                return;
            ClassListBox.UnselectAll();
        }

        // 发送命令 - 筛选条件
        private void PostNewGetFilterByStudentQuestionCommand(string guid)
        {
            // The overlay and IsHitTestVisible false block input until the filter result arrives;
            // the result handler restores both before it checks for failure.
            LoadingWaiting.Visibility = Visibility.Visible;
            IsHitTestVisible = false;
            var cmd = new CommandOfGetClassFilterByTeacherAndCourse()
            {
                UriParam = new ClassFilterParams()
                {
                    AccountId = UserConfigInfos.Instance().Id,
                    CourseGuid = guid
                }
            };
            cmd.NotifyResult += GetFilterByStudentQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetFilterByStudentQuestion_NotifyResult(Command cmd)
        {
            LoadingWaiting.Visibility = Visibility.Collapsed;
            IsHitTestVisible = true;
            // 执行失败
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    // 关闭当前界面
                    Close();
                }
                else
                {
                    Toaster.Toast(cmd.GetErrorMessage(), null);
                }
            }
            else
            {
                // Cast directly to the school filter list, so a model of any other type throws.
                var cmdModel = (IList<SchoolFilterModel>)cmd.Model;

                // 刷新界面数据
                SchoolListBox.ItemsSource = cmdModel;
                // Selecting the first school raises SchoolListBox_OnSelectionChanged, which moves
                // the stage box to its first entry.
                SchoolListBox.SelectedIndex = 0;
            }
        }
    }
}
