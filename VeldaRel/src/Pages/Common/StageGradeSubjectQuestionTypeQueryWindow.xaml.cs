/*
 * Shows a modal filter dialog for choosing a school stage, grade, subject and question type, and
 * returns the choice as a StageGradeSubjectQuestionTypeQuery. Show fills the four list boxes, each
 * headed by an Id 0 or None entry named "全部", preselects the items matching the passed values,
 * creates a fresh query object and blocks in ShowDialog. OK copies the selected Ids and names into
 * that query and marks it successful. Cancel, or a class state change for a student, marks it
 * unsuccessful and closes. The query object is shared by the handlers and read back by Show once
 * the dialog returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Business;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    ///     StageGradeSubjectQuestionTypeQueryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class StageGradeSubjectQuestionTypeQueryWindow
    {
        /// <summary>
        ///     构造函数
        /// </summary>
        public StageGradeSubjectQuestionTypeQueryWindow()
        {
            // A student's window subscribes at construction, so it receives class state
            // changes from before it is shown.
            InitializeComponent();

            //监听课堂暂态
            if (UserConfigInfos.Instance().UserType == UserType.Student)
                DradarelInClassStudent.Instance().InClassStateChanged += InClassStateChanged;
        }

        #region 课堂状态更改

        /// <summary>
        ///     课堂状态更改
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public int InClassStateChanged(DradarelInClassStudent inclassStudent, string inclassGuid, DradarelInClassState state, int code, string errorDescription)
        {
            // Unsubscribes first because the handler is attached to a singleton; otherwise the
            // singleton would keep this closed window referenced and keep calling it on later
            // state changes.
            DradarelInClassStudent.Instance().InClassStateChanged -= InClassStateChanged;
            // Any class state change is treated as a dismissal, so Show returns a query with Suc
            // false, the same as Cancel.
            _query.Suc = false;
            Close();
            return 0;
        }

        #endregion

        #region 其他事件

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the borderless area wired to this handler; DragMove needs the
            // left button to be down, which this event provides.
            DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Each list box is read on its own. A box with no selection leaves its fields at the
            // defaults of the query created in Show. Selecting the "全部" entry writes Id 0 and that
            // name.
            var schoolStageModel = (SchoolStageModel) StageListBox.SelectedItem;
            if (schoolStageModel != null)
            {
                _query.StageId = schoolStageModel.Id;
                _query.StageName = schoolStageModel.Name;
            }
            var gradeModel = (GradeModel) GradeListBox.SelectedItem;
            if (gradeModel != null)
            {
                _query.GradeId = gradeModel.Id;
                _query.GradeName = gradeModel.Name;
            }
            var subjectInfoModel = (SubjectInfoModel) SubjectListBox.SelectedItem;
            if (subjectInfoModel != null)
            {
                _query.SubjectId = subjectInfoModel.Id;
                _query.SubjectName = subjectInfoModel.Name;
            }
            var questionTypeModel = (CourseOrQuestionTypeFilterModel)QuestionTypeListBox.SelectedItem;
            if (questionTypeModel != null)
            {
                // TypeCode was filled from QuestionType values in Show, so this cast gives back
                // the enum; the "全部" entry yields QuestionType.None.
                _query.Type = (QuestionType) questionTypeModel.TypeCode;
                _query.QuestionTypeName = questionTypeModel.TypeName;
            }

            // Suc is set only after all fields are copied; Close ends ShowDialog in Show, which
            // then returns this same object.
            _query.Suc = true;
            Close();
            //释放课堂状态管理资源
            if (UserConfigInfos.Instance().UserType == UserType.Student)
                DradarelInClassStudent.Instance().InClassStateChanged -= InClassStateChanged;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // No selection is copied, so the returned query carries Suc false and otherwise
            // default fields.
            _query.Suc = false;
            Close();
            //释放课堂状态管理资源
            if (UserConfigInfos.Instance().UserType == UserType.Student)
                DradarelInClassStudent.Instance().InClassStateChanged -= InClassStateChanged;
        }

        #endregion

        #region 属性

        /// <summary>
        /// Result shared between Show and the handlers. Show replaces it with a new instance just
        /// before ShowDialog, so nothing set during list population reaches it.
        /// </summary>
        private StageGradeSubjectQuestionTypeQuery _query;

        #endregion

        #region 公共方法

        /// <summary>
        /// Returns the user's choice, or a query with Suc false if the dialog was cancelled, closed
        /// by a class state change, or failed to open. isTeacher picks the data source and the set
        /// of question types offered.
        /// </summary>
        public static StageGradeSubjectQuestionTypeQuery Show(Window owner, int stageId, int gradeId, int subjectId, QuestionType type, bool isTeacher = true)
        {
            StageGradeSubjectQuestionTypeQueryWindow window = null;
            try
            {
                window = new StageGradeSubjectQuestionTypeQueryWindow {Owner = owner};
                // This inner try only guards filling the lists: a failure is logged and the dialog
                // is still shown, with whatever lists were set before the exception.
                try
                {
                    if (isTeacher)
                    {
                        // Each list starts with an Id 0 entry meaning all, so passing 0 for
                        // stageId, gradeId or subjectId preselects it.
                        var stageList = new List<SchoolStageModel>
                        {
                            new SchoolStageModel {Id = 0, Name = "全部"}
                        };
                        var gradeList = new List<GradeModel>
                        {
                            new GradeModel {Id = 0, Name = "全部"}
                        };
                        var subjectList = new List<SubjectInfoModel>
                        {
                            new SubjectInfoModel {Id = 0, Name = "全部"}
                        };
                        var stageGradeSubjects = PublicBusiness.SchoolStageGradeSubjectList;
                        // If the cached teacher data is null, the stage, grade and subject boxes
                        // get no ItemsSource at all, not even the "全部" entry; only question types
                        // are filled.
                        if (stageGradeSubjects != null)
                        {
                            if (stageGradeSubjects.SchoolStageList != null)
                            {
                                stageList.AddRange(stageGradeSubjects.SchoolStageList);
                            }
                            window.StageListBox.ItemsSource = stageList;
                            // The loop does not stop at the first match, so if two items share an
                            // Id the last one ends up selected; an Id not present leaves no
                            // selection.
                            foreach (var schoolStage in stageList)
                            {
                                if (schoolStage.Id == stageId)
                                    window.StageListBox.SelectedItem = schoolStage;
                            }

                            if (stageGradeSubjects.GradeList != null)
                            {
                                gradeList.AddRange(stageGradeSubjects.GradeList);
                            }

                            window.GradeListBox.ItemsSource = gradeList;
                            foreach (var gradeModel in gradeList)
                            {
                                if (gradeModel.Id == gradeId)
                                    window.GradeListBox.SelectedItem = gradeModel;
                            }

                            if (stageGradeSubjects.SubjectList != null)
                            {
                                subjectList.AddRange(stageGradeSubjects.SubjectList);
                            }

                            window.SubjectListBox.ItemsSource = subjectList;
                            foreach (var subjectInfoModel in subjectList)
                            {
                                if (subjectInfoModel.Id == subjectId)
                                    window.SubjectListBox.SelectedItem = subjectInfoModel;
                            }
                        }
                        // Teachers are offered seven question types, including the vote and survey
                        // kinds; the non-teacher branch offers only the first four.
                        var questionTypeModels = new List<CourseOrQuestionTypeFilterModel>
                        {
                            new CourseOrQuestionTypeFilterModel {TypeCode = (int) QuestionType.None, TypeName = "全部"},
                            new CourseOrQuestionTypeFilterModel {TypeCode = (int) QuestionType.SingleChoice, TypeName = "单项选择题"},
                            new CourseOrQuestionTypeFilterModel {TypeCode = (int) QuestionType.MultipleChoice, TypeName = "多项选择题"},
                            new CourseOrQuestionTypeFilterModel {TypeCode = (int) QuestionType.Subjective, TypeName = "主观题"},
                            new CourseOrQuestionTypeFilterModel {TypeCode = (int) QuestionType.SingleVote, TypeName = "单选投票题"},
                            new CourseOrQuestionTypeFilterModel {TypeCode = (int) QuestionType.MultipleVote, TypeName = "多选投票题"},
                            new CourseOrQuestionTypeFilterModel {TypeCode = (int) QuestionType.Survey, TypeName = "调查题"}, 
                        };
                        window.QuestionTypeListBox.ItemsSource = questionTypeModels;
                        foreach (var questionType in questionTypeModels)
                        {
                            // Matching is on the enum value: for example type
                            // QuestionType.Subjective selects the "主观题" entry, and
                            // QuestionType.None selects "全部".
                            if ((QuestionType) questionType.TypeCode == type)
                                window.QuestionTypeListBox.SelectedItem = questionType;
                        }
                    }
                    else
                    {
                        var stageList = new List<SchoolStageModel>
                        {
                            new SchoolStageModel {Id = 0, Name = "全部"}
                        };
                        var gradeList = new List<GradeModel>
                        {
                            new GradeModel {Id = 0, Name = "全部"}
                        };
                        var subjectList = new List<SubjectInfoModel>
                        {
                            new SubjectInfoModel {Id = 0, Name = "全部"}
                        };
                        // Same construction as the teacher branch, but read from the student
                        // variant of the cached stage, grade and subject data.
                        var stuSchoolStageGradeSubjects = PublicBusiness.StuSchoolStageGradeSubjectList;
                        if (stuSchoolStageGradeSubjects != null)
                        {
                            if (stuSchoolStageGradeSubjects.SchoolStageList != null)
                            {
                                stageList.AddRange(stuSchoolStageGradeSubjects.SchoolStageList);
                            }
                            window.StageListBox.ItemsSource = stageList;
                            foreach (var schoolStage in stageList)
                            {
                                if (schoolStage.Id == stageId)
                                    window.StageListBox.SelectedItem = schoolStage;
                            }

                            if (stuSchoolStageGradeSubjects.GradeList != null)
                            {
                                gradeList.AddRange(stuSchoolStageGradeSubjects.GradeList);
                            }

                            window.GradeListBox.ItemsSource = gradeList;
                            foreach (var gradeModel in gradeList)
                            {
                                if (gradeModel.Id == gradeId)
                                    window.GradeListBox.SelectedItem = gradeModel;
                            }

                            if (stuSchoolStageGradeSubjects.SubjectList != null)
                            {
                                subjectList.AddRange(stuSchoolStageGradeSubjects.SubjectList);
                            }

                            window.SubjectListBox.ItemsSource = subjectList;
                            foreach (var subjectInfoModel in subjectList)
                            {
                                if (subjectInfoModel.Id == subjectId)
                                    window.SubjectListBox.SelectedItem = subjectInfoModel;
                            }
                        }
                        // A type outside these four, such as a vote type passed in, leaves the
                        // question type box unselected.
                        var questionTypeModels = new List<CourseOrQuestionTypeFilterModel>
                        {
                            new CourseOrQuestionTypeFilterModel {TypeCode = (int) QuestionType.None, TypeName = "全部"},
                            new CourseOrQuestionTypeFilterModel {TypeCode = (int) QuestionType.SingleChoice, TypeName = "单项选择题"},
                            new CourseOrQuestionTypeFilterModel {TypeCode = (int) QuestionType.MultipleChoice, TypeName = "多项选择题"},
                            new CourseOrQuestionTypeFilterModel {TypeCode = (int) QuestionType.Subjective, TypeName = "主观题"}
                        };
                        window.QuestionTypeListBox.ItemsSource = questionTypeModels;
                        foreach (var questionType in questionTypeModels)
                        {
                            if ((QuestionType) questionType.TypeCode == type)
                                window.QuestionTypeListBox.SelectedItem = questionType;
                        }
                    }
                }
                catch (Exception ep)
                {
                    LogHelper.WriteException(ep);
                }
                // Created after the lists are filled and before the dialog opens, so the OK and
                // Cancel handlers write into this instance.
                window._query = new StageGradeSubjectQuestionTypeQuery();
                // Blocks until a handler calls Close; as a modal dialog it keeps the user from
                // interacting with the application's other windows meanwhile.
                window.ShowDialog();
                return window._query;
            }
            catch (Exception ee)
            {
                // Failures in creating or showing the window land here; the user is told through a
                // toast and a failed query is returned instead of the exception propagating.
                Toaster.Toast("出现异常：" + ee.Message, null, false);
                LogHelper.WriteException(ee);
                return new StageGradeSubjectQuestionTypeQuery {Suc = false};
            }
        }

        #endregion

        private void StageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void GradeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
