/*
 * Presents a modal picker for a course's stage, grade and subject and returns the choice as a
 * CourseCategory. Show copies the shared PublicBusiness.StageGradeSubjectLinkageList into a
 * three-level tree of StageInfo, GradeInfo and SubjectInfoModel objects. It then finds the list
 * positions of the requested ids and blocks in ShowDialog. Selecting a stage fills the grade list,
 * and selecting a grade fills the subject list. The two selection handlers apply the precomputed
 * grade and subject positions once, on the first pass, and OnOk or OnCancel write the outcome into
 * _category, which Show returns after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// CategorySelectionWindow.xaml
    /// </summary>
    public partial class CategorySelectionWindow : Window
    {
        //===================================================================
        //initialization process
        //===================================================================
        public CategorySelectionWindow()
        {
            InitializeComponent();
        }

        //===================================================================
        //Construction and variables
        //===================================================================
        private CourseCategory _category;
        /// <summary>
        /// Stage tree built by Show and set as the window's data context; each stage holds its
        /// grades and each grade holds its subjects.
        /// </summary>
        private List<StageInfo> _stageInfos = new List<StageInfo>();
        /// <summary>
        /// Set on the first stage selection, so the preset grade index is applied once; later stage
        /// changes only swap the grade list.
        /// </summary>
        private bool _isConfigGrade;
        /// <summary>
        /// Set on the first grade selection that follows grade configuration, so _subjectIndex is
        /// applied once.
        /// </summary>
        private bool _isConfigSubject;
        /// <summary>
        /// Positions that Show finds for the requested ids; -1 means no match and selects nothing
        /// in the matching list.
        /// </summary>
        private int _stageIndex = -1;
        private int _gradeIndex = -1;
        private int _subjectIndex = -1;


        //===================================================================
        //In response to specific events
        //===================================================================
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           DragMove();
        }

        /// <summary>
        /// Copies each level that has a selection into _category; a level with nothing selected
        /// keeps the default id 0 and a null name, and Suc still becomes true.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            StageInfo stage = (StageInfo)StageListBox.SelectedItem;
            if (stage != null)
            {
                _category.StageId = stage.Id;
                _category.StageName = stage.Name;
            }

            GradeInfo grade = (GradeInfo)GradeListBox.SelectedItem;
            if (grade != null)
            {
                _category.GradeId = grade.Id;
                _category.GradeName = grade.Name;
            }

            SubjectInfoModel subject = (SubjectInfoModel)SubjectListBox.SelectedItem;
            if (subject != null)
            {
                _category.SubjectId = subject.Id;
                _category.SubjectName = subject.Name;
            }

            _category.Suc = true;
            this.Close();
        }

        /// <summary>
        /// Marks the result as cancelled; closing the window any other way also leaves Suc at its
        /// default false, because Show creates _category fresh.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _category.Suc = false;
            this.Close();
        }

        //===================================================================
        //The external interface
        //===================================================================
        //-------------------------------------------------------------------
        public static CourseCategory Show(Window owner, int selectStageId, int selectGradeId, int selectSubjectId)
        {
            // Any exception while building or showing the window is toasted, logged and turned
            // into a result with Suc false, so callers get a non-null CourseCategory on every
            // path.
            try
            {
               
                //-------------------------------------------------------
                //Create window
                //-------------------------------------------------------
                CategorySelectionWindow win = new CategorySelectionWindow
                                         {
                                             Owner = owner
                                         };
                //-------------------------------------------------------
                //configuration
                //-------------------------------------------------------
                win._stageInfos = new List<StageInfo>();
                // A null linkage list gives an empty tree, and the window still opens with nothing
                // to select; GradeList and SubjectList are looped over without null checks, so
                // each must be non-null.
                if (PublicBusiness.StageGradeSubjectLinkageList!=null)
                {
                    foreach (StageFilterModel stageFilterModel in PublicBusiness.StageGradeSubjectLinkageList)
                    {
                        StageInfo stageInfo = new StageInfo() { Id = stageFilterModel.SchoolStageId, Name = stageFilterModel.SchoolStageName };
                        foreach (GradeFilterModel gradeFilterModel in stageFilterModel.GradeList)
                        {
                            GradeInfo gradeInfo = new GradeInfo() { Id = gradeFilterModel.GradeId, Name = gradeFilterModel.GradeName };
                            foreach (SubjectFilterModel subjectFilterModel in gradeFilterModel.SubjectList)
                            {
                                SubjectInfoModel subjectInfoModel = new SubjectInfoModel()
                                                                        {
                                                                            Id = subjectFilterModel.SubjectId,
                                                                            Name = subjectFilterModel.SubjectName
                                                                        };
                                gradeInfo.Items.Add(subjectInfoModel);
                            }

                            stageInfo.Items.Add(gradeInfo);
                        }
                        win._stageInfos.Add(stageInfo);
                    }
                }
                

                //-------------------------------------------------------
                //initial value
                //-------------------------------------------------------
                int index = -1;
                // Finds the first stage whose Id equals selectStageId, then the matching grade
                // inside that stage, then the matching subject inside that grade, and each search
                // stops at its first match; for example, stage ids [1,2,3] with selectStageId 2
                // give index 1, grades [7,8] with selectGradeId 8 give _gradeIndex 1, and a
                // subject id that is not present leaves _subjectIndex at -1.
                if (win._stageInfos!=null)
                {
                    for (int stage = 0; stage < win._stageInfos.Count; stage++)
                    {
                        if (win._stageInfos[stage].Id == selectStageId)
                        {
                            index = stage;
                            win._stageIndex = stage;
                            IList<GradeInfo> gradeInfos = win._stageInfos[stage].Items;
                            if (gradeInfos != null)
                            {
                                for (int grade = 0; grade < gradeInfos.Count; grade++)
                                {
                                    if (gradeInfos[grade].Id == selectGradeId)
                                    {
                                        win._gradeIndex = grade;
                                        IList<SubjectInfoModel> subjectInfoModels = gradeInfos[grade].Items;
                                        if (subjectInfoModels != null)
                                        {
                                            for (int subject = 0; subject < subjectInfoModels.Count; subject++)
                                            {
                                                if (subjectInfoModels[subject].Id == selectSubjectId)
                                                {
                                                    win._subjectIndex = subject;
                                                    break;
                                                }
                                            }
                                        }

                                        break;
                                    }
                                }
                            }

                            break;
                        }
                    }
                }
                // Created before the dialog opens so that OnOk and OnCancel always have an object
                // to write to.
                win._category = new CourseCategory();
                win.DataContext = win._stageInfos;

                //-------------------------------------------------------
                //Show window
                //-------------------------------------------------------
                win.StageListBox.SelectedIndex = index;
                // Setting StageListBox.SelectedIndex just above raises
                // StageListBox_OnSelectionChanged when index is 0 or more; that cascades the grade
                // and subject presets before the dialog shows, and ShowDialog then blocks until
                // the window closes.
                win.ShowDialog();
                // Read after the dialog closes, so it holds whatever OnOk or OnCancel wrote.
                return win._category;
                
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                CourseCategory ret = new CourseCategory() { Suc = false };
                return ret;

            }

        }

        //===================================================================
        //Private auxiliary function
        //===================================================================
        //-------------------------------------------------------------------
        //event
        //-------------------------------------------------------------------
        private void StageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Swaps the grade list to the chosen stage's grades, or clears it when no stage is
            // selected.
            StageInfo info = (StageInfo) StageListBox.SelectedItem;
            GradeListBox.ItemsSource = info == null ? null : info.Items;
            // Runs only on the first call: the index is reset to -1 and then set to _gradeIndex so
            // that a real index raises a selection change, and _isConfigGrade is set before that
            // so GradeListBox_OnSelectionChanged sees it and applies the subject preset.
            if (!_isConfigGrade)
            {
                GradeListBox.SelectedIndex = -1;
                _isConfigGrade = true;
                GradeListBox.SelectedIndex = _gradeIndex;
            }
        }

        private void GradeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Swaps the subject list to the chosen grade's subjects, or clears it when no grade is
            // selected.
            GradeInfo info = (GradeInfo) GradeListBox.SelectedItem;
            SubjectListBox.ItemsSource = info == null ? null : info.Items;
            // The subject preset runs on the first grade change after grade configuration; a grade
            // change that arrives before it is skipped by the _isConfigGrade check.
            if (_isConfigGrade && !_isConfigSubject)
            {
                _isConfigSubject = true;
                SubjectListBox.SelectedIndex = _subjectIndex;
            }
        }
    }

   
}
