/*
 * Shows a modal, draggable dialog for picking a grade and a subject, and returns both as one
 * GradeSubjectQuery. Show builds the window and fills two list boxes from
 * PublicBusiness.SchoolStageGradeSubjectList, each headed by an extra Id 0 entry. It preselects
 * the entries whose ids match the arguments, then assigns _query and blocks on ShowDialog. OnOk
 * copies each selection into _query and sets Suc true, while OnCancel sets Suc false. Show then
 * returns that same object.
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
    public partial class GradeSubjectQueryWindow
    {
        /// <summary>
        /// Stays null until Show assigns it after the lists are filled, and both button handlers
        /// dereference it, so the window has to be opened through Show.
        /// </summary>
        private GradeSubjectQuery _query;
        public GradeSubjectQueryWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Grade and subject are read independently, so a missing selection in one box leaves
            // only that pair of fields untouched.
            var grade = (GradeModel)GradeListBox.SelectedItem;
            if (grade != null)
            {
                _query.GradeId = grade.Id;
                _query.GradeName = grade.Name;
            }
            var subject = (SubjectInfoModel)SubjectListBox.SelectedItem;
            if (subject != null)
            {
                _query.SubjectId = subject.Id;
                _query.SubjectName = subject.Name;
            }
            _query.Suc = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _query.Suc = false;
            Close();
        }

        /// <summary>
        /// Never returns null. An exception outside list loading is toasted and logged, and yields
        /// a new GradeSubjectQuery with Suc false.
        /// </summary>
        public static GradeSubjectQuery Show(Window owner, int gradeId, int subjectId)
        {
            try
            {
                var queryWindow = new GradeSubjectQueryWindow()
                {
                    Owner = owner
                };
                try
                {
                    var gradeList = new List<GradeModel> { new GradeModel { Id = 0, Name = "全部" } };
                    var subjectList = new List<SubjectInfoModel> { new SubjectInfoModel { Id = 0, Name = "全部" } };
                    var result = PublicBusiness.SchoolStageGradeSubjectList;
                    // When the shared data is null, neither list box gets an ItemsSource and the
                    // dialog opens empty. Confirming it then still reports Suc true with no ids
                    // set.
                    if (result != null)
                    {
                        if (result.GradeList != null)
                        {
                            gradeList.AddRange(result.GradeList);
                        }
                        queryWindow.GradeListBox.ItemsSource = gradeList;
                        // For example, gradeId 0 selects the prepended entry, while an id missing
                        // from the list leaves the box unselected. Without a break, the last
                        // duplicate id wins.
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
                        // The subject list is filled from the full shared list whatever grade is
                        // selected, so the two choices are not filtered against each other.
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
                    // Only logged. The window is still shown, with whichever lists were filled
                    // before the error.
                    LogHelper.WriteException(ext);
                }
                queryWindow._query = new GradeSubjectQuery();
                queryWindow.ShowDialog();
                return queryWindow._query;
            }
            catch (System.Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return new GradeSubjectQuery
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
