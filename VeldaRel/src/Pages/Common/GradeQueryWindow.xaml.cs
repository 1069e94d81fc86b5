/*
 * Shows a modal, draggable dialog for picking one grade and returns the choice as a GradeQuery.
 * The static Show builds the window and fills its list from
 * PublicBusiness.SchoolStageGradeSubjectList, with an extra Id 0 entry in front. It preselects the
 * grade matching the given id, then assigns _query and blocks on ShowDialog. OnOk or OnCancel
 * write into that same _query and close the window, so Show hands back the object the buttons
 * filled.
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
    public partial class GradeQueryWindow
    {
        /// <summary>
        /// Stays null until Show assigns it just before ShowDialog, and OnOk and OnCancel
        /// dereference it, so the window has to be opened through Show.
        /// </summary>
        private GradeQuery _query;
        public GradeQueryWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, which is why it sits in this
            // handler.
            this.DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // The list holds only the GradeModel items set in Show, so the cast holds. With
            // nothing selected, the grade fields keep whatever a new GradeQuery holds, but Suc is
            // still set to true.
            var grade = (GradeModel) GradeListBox.SelectedItem;
            if (grade != null)
            {
                _query.GradeId = grade.Id;
                _query.GradeName = grade.Name;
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
        /// Never returns null. Any failure outside list loading gives a fresh GradeQuery with Suc
        /// false.
        /// </summary>
        public static GradeQuery Show(Window owner, int gradeId)
        {
            try
            {
                var queryWindow = new GradeQueryWindow()
                {
                    Owner = owner
                };
                try
                {
                    var gradeList = new List<GradeModel> { new GradeModel { Id = 0, Name = "全部" } };
                    var result = PublicBusiness.SchoolStageGradeSubjectList;
                    if (result != null)
                    {
                        if (result.GradeList != null)
                        {
                            gradeList.AddRange(result.GradeList);
                        }
                        queryWindow.GradeListBox.ItemsSource = gradeList;
                        // There is no break, so if two entries share an id the last one wins. A
                        // gradeId of 0 selects the prepended entry, and an id not in the list
                        // leaves nothing selected.
                        foreach (var grade in gradeList)
                        {
                            if (grade.Id == gradeId)
                            {
                                queryWindow.GradeListBox.SelectedItem = grade;
                            }
                        }
                    }
                }
                catch (System.Exception ext)
                {
                    // Loading errors are only logged. The dialog still opens, and its list is left
                    // empty if ItemsSource was never set.
                    LogHelper.WriteException(ext);
                }                
                queryWindow._query = new GradeQuery();
                queryWindow.ShowDialog();
                return queryWindow._query;
            }
            catch (System.Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return new GradeQuery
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
