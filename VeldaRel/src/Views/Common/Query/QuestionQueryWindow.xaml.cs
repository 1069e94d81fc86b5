/*
 * Provides a modal dialog for choosing stage, grade, subject and question type filters for
 * questions. Show builds the window with the caller's earlier choices and a new QuestionQuery,
 * then blocks in ShowDialog. It returns that query with Suc true after OK and false after cancel.
 * An exception yields a fresh query with Suc false instead. On first becoming visible, the window
 * requests the filter tree with a teacher or a student command; both results go to the same
 * handler. The four lists cascade, so a new selection at one level resets the next level to its
 * first item.
 */
using System;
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

namespace VeldaRel.Views.Common.Query
{
    /// <summary>
    /// 答疑问题查询窗口
    /// </summary>
    public partial class QuestionQueryWindow
    {
        /// <summary>
        /// Ensures the filter request is sent only the first time the window becomes visible, not
        /// on later visibility changes.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Created in Show and filled in by OnOk or OnCancel. If the window closes another way, the
        /// query keeps the values its constructor gave it.
        /// </summary>
        private VeldaRel.Common.Other.QuestionQuery _query;

        private bool _isTeacher;
        /// <summary>
        /// The caller's earlier filter, selected again once the lists have loaded.
        /// </summary>
        private int _stageId;
        private int _gradeId;
        private int _subjectId;
        private QuestionType _type;
        public QuestionQueryWindow()
        {
            InitializeComponent();
        }

        private void QuestionQueryWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(_inited) return;


            // NewValue is false on a hide. _inited stays false until the window actually becomes
            // visible.
            if ((bool)e.NewValue)
            {
                _inited = true;


                if (_isTeacher)
                {
                    PostNewGetFilterByTeacherMyCourseCommand();
                }
                else
                {
                    PostNewGetFilterByStudentQuestionCommand();
                }

            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        //查询确实点击
        private void OnOk(object sender, RoutedEventArgs e)
        {

            // A level overwrites the query's id and name only when it has a selection. An empty
            // list leaves that level's fields as they were.
            var stage = (StageFilterModel)StageListBox.SelectedItem;
            if (stage != null)
            {
                _query.StageId = stage.SchoolStageId;
                _query.StageName = stage.SchoolStageName;
            }

            var grade = (GradeFilterModel)GradeListBox.SelectedItem;
            if (grade != null)
            {
                _query.GradeId = grade.GradeId;
                _query.GradeName = grade.GradeName;
            }

            var subject = (SubjectFilterModel)SubjectListBox.SelectedItem;
            if (subject != null)
            {
                _query.SubjectId = subject.SubjectId;
                _query.SubjectName = subject.SubjectName;
            }

            var type = (CourseOrQuestionTypeFilterModel)QuestionTypeListBox.SelectedItem;
            if (type != null)
            {
                // TypeCode is cast straight to QuestionType, so the received codes must line up
                // with the enum's values.
                _query.Type =(QuestionType) type.TypeCode;
                _query.QuestionTypeName = type.TypeName;
            }

            // Suc is set before Close, so Show's caller can tell OK apart from cancel.
            _query.Suc = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _query.Suc = false;
            Close();
        }

        public static QuestionQuery Show(Window owner,int stageId, int gradeId,int subjectId,QuestionType type, bool isTeacher=true)
        {

            try
            {
                var win = new QuestionQueryWindow
                {
                    Owner = owner,
                    _isTeacher = isTeacher,
                    _stageId = stageId,
                    _gradeId = gradeId,
                    _subjectId = subjectId,
                    _type = type,
                    _query = new QuestionQuery()
                };

                win.ShowDialog();

                return win._query;
            }
            catch (Exception ex)
            {
                // The error is logged and toasted. The caller still gets a query with Suc false
                // rather than an exception.
                Toaster.Toast("出现异常：" + ex.Message, null, false);
                LogHelper.WriteException(ex);

            }

            return new QuestionQuery
            {
                Suc = false
            };
        }

        //改变阶段 ,学年选中 第一个值
        private void StageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When this changes the grade selection, GradeListBox's handler runs in turn and
            // resets the subject list, whose handler resets the type list. One stage change can
            // therefore ripple through all four levels.
            GradeListBox.SelectedIndex = 0;
        }

        //改变学年 , 学科选中 第一个值
        private void GradeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SubjectListBox.SelectedIndex = 0;
        }

        //改变科目  ,类型                第一个值
        private void SubjectListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            QuestionTypeListBox.SelectedIndex = 0;
        }

        #region 获取条件信息

        private void PostNewGetFilterByStudentQuestionCommand()
        {
            // The lists stay hidden and Waiting shows loading until the result handler swaps them
            // back.
            ListGrid.Visibility = Visibility.Collapsed;
            Waiting.State = LoadState.Loading;

            // The student request carries only the current account id.
            var cmd = new CommandOfGetFilterByStudentQuestion
            {
                UriParam = UserConfigInfos.Instance().Id
            };
            cmd.NotifyResult += GetFilterByStudentQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void PostNewGetFilterByTeacherMyCourseCommand()
        {
            ListGrid.Visibility = Visibility.Collapsed;
            Waiting.State = LoadState.Loading;

            // The teacher request sends the account id with Type 2. Its result goes to the same
            // handler as the student request, which also reads it as a list of stages.
            var cmd = new CommandOfGetFilterByTeacherMyCourse
            {
                UriParam = new CloudCourseQuestionFilterParams
                {
                    AccountId = UserConfigInfos.Instance().Id,
                    Type = 2
                }
            };

            cmd.NotifyResult += GetFilterByStudentQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetFilterByStudentQuestion_NotifyResult(Business.Cmd.Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // A disconnected failure closes the window without setting Suc. Other failures
                // switch Waiting to Repeat, and its retry calls Waiting_OnTryLoad.
                if (cmd.Disconnected)
                {
                    this.Close();
                }
                else
                {
                    Waiting.State = LoadState.Repeat;
                    Toaster.Toast(cmd.GetErrorMessage());
                }

            }
            else
            {
                Waiting.State = LoadState.Complete;
                ListGrid.Visibility = Visibility.Visible;

                var list = (IList<StageFilterModel>) cmd.Model;
                StageListBox.ItemsSource = list;
                // Each level below is searched among the list box's current items after the level
                // above has been selected. A saved id is restored only if it is listed there;
                // otherwise that level keeps its first item. Each restore also triggers the reset
                // of the next level, which the later lines then override when they find a match.
                StageListBox.SelectedIndex = 0;

                // The caller's earlier choice is selected again at each level that still lists it.
                var stage = list.FirstOrDefault(t => t.SchoolStageId == _stageId);
                if (stage != null) StageListBox.SelectedItem = stage;
                var grade = GradeListBox.Items.OfType<GradeFilterModel>().FirstOrDefault(t => t.GradeId == _gradeId);
                if (grade != null) GradeListBox.SelectedItem = grade;
                var subject = SubjectListBox.Items.OfType<SubjectFilterModel>().FirstOrDefault(t => t.SubjectId == _subjectId);
                if (subject != null) SubjectListBox.SelectedItem = subject;
                var type = QuestionTypeListBox.Items.OfType<CourseOrQuestionTypeFilterModel>().FirstOrDefault(t => t.TypeCode == (int)_type);
                if (type != null) QuestionTypeListBox.SelectedItem = type;
            }

        }




        #endregion

        /// <summary>
        /// A retry resends the same role-specific request as the first load. _inited is untouched,
        /// so no second load comes from visibility.
        /// </summary>
        private void Waiting_OnTryLoad()
        {
            if (_isTeacher)
            {
                PostNewGetFilterByTeacherMyCourseCommand();
            }
            else
            {
                PostNewGetFilterByStudentQuestionCommand();
            }
        }
    }
}
