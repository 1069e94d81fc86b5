/*
 * Shows a modal dialog where the user picks a school, stage, grade and subject, and returns the
 * picks to the caller. Show builds four lists, each led by an id 0 "全部" entry and followed by the
 * cached entries from PublicBusiness. It preselects the entries whose ids match the arguments,
 * then blocks in ShowDialog. OnOk copies each selected entry's id and name into the shared query
 * and sets Suc, while OnCancel only clears Suc. Show returns that same query object once the
 * dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Pages.Common
{
    public partial class SchoolStageGradeSubjectQueryWindow
    {
        /// <summary>
        /// Created in Show just before ShowDialog. The button handlers write their result into it.
        /// </summary>
        private SchoolStageGradeSubjectQuery _query;
        public SchoolStageGradeSubjectQueryWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WPF allows DragMove only while the left mouse button is down, which is why it is called
        /// from this handler.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Picking a "全部" entry still writes into the query, giving id 0 and name "全部". For
        /// example, choosing a school with Id 5 sets SchoolId to 5 along with that school's Name.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            // A list with no selection leaves its fields at the defaults of the new query.
            var school = (SchoolModel)SchoolListBox.SelectedItem;
            if (school != null)
            {
                _query.SchoolId = school.Id;
                _query.SchoolName = school.Name;
            }
            var stage = (SchoolStageModel)StageListBox.SelectedItem;
            if (stage != null)
            {
                _query.StageId = stage.Id;
                _query.StageName = stage.Name;
            }
            var grade = (GradeModel) GradeListBox.SelectedItem;
            if (grade != null)
            {
                _query.GradeId = grade.Id;
                _query.GradeName = grade.Name;
            }
            var subject = (SubjectInfoModel) SubjectListBox.SelectedItem;
            if (subject != null)
            {
                _query.SubjectId = subject.Id;
                _query.SubjectName = subject.Name;
            }
            // Suc tells the caller that the user confirmed. OnCancel sets it false.
            _query.Suc = true;
            this.Close();
        }

        /// <summary>
        /// Only Suc is touched here, so the ids and names keep whatever the new query was created
        /// with.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _query.Suc = false;
            this.Close();
        }

        /// <summary>
        /// The four ids choose which entries start out selected. An id of 0 matches the leading
        /// "全部" entry, so passing 0 preselects "全部".
        /// </summary>
        public static SchoolStageGradeSubjectQuery Show(Window owner, int schoolId, int stageId, int gradeId, int subjectId)
        {
            try
            {
                // A failure while filling the lists is logged, and the dialog still opens with
                // whatever was filled.
                SchoolStageGradeSubjectQueryWindow wnd = new SchoolStageGradeSubjectQueryWindow { Owner = owner };
                try
                {
                    //初始化
                    var schoolList = new System.Collections.Generic.List<SchoolModel>
                    {
                        new SchoolModel { Id = 0, Name = "全部" }
                    };
                    var stageList = new System.Collections.Generic.List<SchoolStageModel>
                    {
                        new SchoolStageModel {Id = 0, Name = "全部"}
                    };
                    var gradeList = new System.Collections.Generic.List<GradeModel>
                    {
                        new GradeModel {Id = 0, Name = "全部"}
                    };
                    var subjectList = new System.Collections.Generic.List<SubjectInfoModel>
                    {
                        new SubjectInfoModel {Id = 0, Name = "全部"}
                    };
                    //有数据的话 添加到列表中
                    var ssgssList = PublicBusiness.SchoolStageGradeSubjectList;
                    // With no cached data, none of the lists gets an ItemsSource and all four stay
                    // empty.
                    if (ssgssList != null)
                    {
                        if (ssgssList.SchoolList != null) //获取学校列表
                        {
                            // AddRange appends after the placeholder, so the cached entries keep
                            // their order below "全部".
                            schoolList.AddRange(ssgssList.SchoolList);
                        }
                        // The source is set before the matching loop because a ListBox only keeps
                        // a SelectedItem that belongs to its items.
                        wnd.SchoolListBox.ItemsSource = schoolList;//设置列表数据源
                        // The loop does not stop at the first match, so with duplicate ids the
                        // last matching item stays selected.
                        foreach (var school in schoolList)      //school循环
                        {
                            // For example, schoolId 3 selects the entry with Id 3. If no entry has
                            // that id, the list is left with no selection. If a cached entry also
                            // uses Id 0, it replaces "全部" as the selection for an id of 0.
                            if (school.Id == schoolId) //判断学校id是否和传入的id一致 如果一致则设置SelectedItem（选中项）
                            {
                                wnd.SchoolListBox.SelectedItem = school;
                            }
                        }

                        //同上
                        if (ssgssList.SchoolStageList != null)
                        {
                            stageList.AddRange(ssgssList.SchoolStageList);
                        }
                        wnd.StageListBox.ItemsSource = stageList;
                        foreach (var stage in stageList)
                        {
                            if (stage.Id == stageId)
                            {
                                wnd.StageListBox.SelectedItem = stage;
                            }
                        }
                        //同上
                        if (ssgssList.GradeList != null)
                        {
                            gradeList.AddRange(ssgssList.GradeList);
                        }
                        wnd.GradeListBox.ItemsSource = gradeList;
                        foreach (var grade in gradeList)
                        {
                            if (grade.Id == gradeId)
                            {
                                wnd.GradeListBox.SelectedItem = grade;
                            }
                        }
                        //同上
                        if (ssgssList.SubjectList != null)
                        {
                            subjectList.AddRange(ssgssList.SubjectList);
                        }
                        wnd.SubjectListBox.ItemsSource = subjectList;
                        foreach (var subject in subjectList)
                        {
                            if (subject.Id == subjectId)
                            {
                                wnd.SubjectListBox.SelectedItem = subject;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                  // The catch also covers a failed cast or a null entry in a cached list. Lists
                  // that were already filled keep their items and selection.
                  LogHelper.WriteException(ex);
                }
                // This is assigned after filling the lists, so a query exists for the handlers
                // even if filling threw.
                wnd._query = new SchoolStageGradeSubjectQuery();
                // Returns only after OnOk, OnCancel or the window's own close. By then the
                // handlers have written into _query.
                wnd.ShowDialog();
                return wnd._query;
            }
            catch (Exception ex)
            {
                // This outer catch handles failures in creating the window or in ShowDialog, and
                // it also toasts the message to the user.
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                // The caller reads Suc false as no selection.
                return new SchoolStageGradeSubjectQuery { Suc = false };
            }
        }

        private void SchoolListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
       
        }

        private void StageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void GradeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
