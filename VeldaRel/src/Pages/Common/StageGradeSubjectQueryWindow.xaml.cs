/*
 * Shows a modal, draggable dialog for picking a school stage, a grade and a subject, and returns
 * all three as one StageGradeSubjectQuery. Show builds the window and fills three list boxes from
 * PublicBusiness.SchoolStageGradeSubjectList, each with an extra Id 0 entry first. It preselects
 * the entries whose ids match the arguments, then assigns _query and blocks on ShowDialog. OnOk
 * copies each of the three selections into _query and marks Suc true, and OnCancel marks it false.
 * Show returns that same object to the caller.
 */
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Pages.Common
{
    public partial class StageGradeSubjectQueryWindow
    {
        /// <summary>
        /// Stays null until Show assigns it right before ShowDialog, and OnOk and OnCancel
        /// dereference it, so opening the window any other way fails on the first button press.
        /// </summary>
        private StageGradeSubjectQuery _query;
        public StageGradeSubjectQueryWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Each box is read on its own, and a box with no selection leaves its id and name as
            // the new query holds them. The casts hold because Show sets each ItemsSource to a
            // list of exactly that model type.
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
            // Suc is set only here and in OnCancel. Closing the window any other way leaves it as
            // the new query was built.
            _query.Suc = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _query.Suc = false;
            Close();
        }

        /// <summary>
        /// Never returns null. An exception outside list loading shows a toast, is logged, and
        /// gives a new StageGradeSubjectQuery with Suc false.
        /// </summary>
        public static StageGradeSubjectQuery Show(Window owner, int stageId, int gradeId, int subjectId)
        {
            try
            {
                var queryWindow = new StageGradeSubjectQueryWindow()
                {
                    Owner = owner
                };
                try
                {
                    var stageList = new List<SchoolStageModel> { new SchoolStageModel { Id = 0, Name = "全部" } };
                    var gradeList = new List<GradeModel> { new GradeModel { Id = 0, Name = "全部" } };
                    var subjectList = new List<SubjectInfoModel> { new SubjectInfoModel { Id = 0, Name = "全部" } };
                    var result = PublicBusiness.SchoolStageGradeSubjectList;
                    // With null shared data, no list gets an ItemsSource. The dialog opens with
                    // three empty boxes and OK still returns Suc true.
                    if (result != null)
                    {
                        if (result.SchoolStageList != null)
                        {
                            stageList.AddRange(result.SchoolStageList);
                        }
                        queryWindow.StageListBox.ItemsSource = stageList;
                        // For example, with stageId 0 the prepended entry is selected. If the
                        // stage list held ids 1 and 2 and stageId were 3, nothing would be
                        // selected. The loop never breaks, so the last matching duplicate wins.
                        foreach (var stage in stageList)
                        {
                            if (stage.Id == stageId)
                            {
                                queryWindow.StageListBox.SelectedItem = stage;
                            }
                        }
                        if (result.GradeList != null)
                        {
                            gradeList.AddRange(result.GradeList);
                        }
                        // Grades are not filtered by the chosen stage, and subjects are not
                        // filtered by stage or grade. Each box gets its full shared list.
                        queryWindow.GradeListBox.ItemsSource = gradeList;
                        foreach (var grade in gradeList)
                        {
                            if (grade.Id == gradeId)
                            {
                                queryWindow.GradeListBox.SelectedItem = grade;
                            }
                        }
                        if (result.SubjectList != null)
                        {
                            subjectList.AddRange(result.SubjectList);
                        }
                        queryWindow.SubjectListBox.ItemsSource = subjectList;
                        foreach (var subject in subjectList)
                        {
                            if (subject.Id == subjectId)
                            {
                                queryWindow.SubjectListBox.SelectedItem = subject;
                            }
                        }
                    }
                }
                catch (System.Exception ext)
                {
                    // Only logged. The dialog still opens with whichever boxes were filled before
                    // the error, and the rest stay empty.
                    LogHelper.WriteException(ext);
                }
                queryWindow._query = new StageGradeSubjectQuery();
                queryWindow.ShowDialog();
                return queryWindow._query;
            }
            catch (System.Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return new StageGradeSubjectQuery
                {
                    Suc = false
                };
            }
            
        }

        private void StageListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            
        }

        private void GradeListBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            
        }

    }
}
