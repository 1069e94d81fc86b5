/*
 * A modal filter picker that returns a QuestionQuery holding the chosen stage, grade, subject and
 * question type. Show stores the caller's initial ids, type and role, fills the fixed question
 * type list, creates _query, runs the dialog and returns _query. The first time the window becomes
 * visible it requests filter options with a teacher or student command, both answered by
 * GetFilterByStudentQuestion_NotifyResult. That handler converts the result into stage items and
 * preselects the caller's stage, grade and subject where they match. Changing the stage resets the
 * grade to index 0, which in turn resets the subject. OnOk copies the selections into _query and
 * sets Suc to true; OnCancel sets Suc to false.
 */
using Microsoft.Windows.Themes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using VeldaRel.Business.Response;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Business.Model;
using VeldaRel.Business;
using CefSharp;
using CefSharp.WinForms;
using CefSharp.Wpf;
using VeldaRel.Waiting;

namespace VeldaRel.Pages.Query
{
    /// <summary>
    /// QuestionQueryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionQueryWindow : Window
    {
        /// <summary>
        /// Set before the request is sent, so later hide and show cycles never reload the filters.
        /// </summary>
        private bool _inited = false;

        /// <summary>
        /// Created in Show before ShowDialog; OnOk and OnCancel write into it, so they depend on
        /// Show having set it.
        /// </summary>
        private QuestionQuery _query;

        /// <summary>
        /// Chooses which command supplies the filter options; Show defaults it to true.
        /// </summary>
        private bool _isTeacher;

        /// <summary>
        /// Question type to preselect; one missing from the fixed list leaves index 0 selected.
        /// </summary>
        private QuestionType _type;

        /// <summary>
        /// Stage, grade and subject ids to preselect once filters load; an id matching no item
        /// keeps index 0 in that list.
        /// </summary>
        private int _stageId;

        private int _gradeId;

        private int _subjectId;

        public QuestionQueryWindow()
        {
            InitializeComponent();
        }

        private void QuestionQueryWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_inited == true)
            {
                return;
            }

            // NewValue is the new IsVisible value, so loading starts only when the window is
            // shown, never when it is hidden.
            if ((bool)e.NewValue == true)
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

        /// <summary>
        /// Window鼠标左键按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Each part is optional: a list box with no selection leaves that part of _query
            // unchanged. The casts are direct, so selected items must be these model types.
            StageLevelModel stage = (StageLevelModel)StageListBox.SelectedItem;
            if (stage != null)
            {
                _query.StageId = stage.Id;
                _query.StageName = stage.Name;
            }

            GradeLevelModel grade = (GradeLevelModel)GradeListBox.SelectedItem;
            if (grade != null)
            {
                _query.GradeId = grade.Id;
                _query.GradeName = grade.Name;
            }

            SubjectLevelModel subject = (SubjectLevelModel)SubjectListBox.SelectedItem;
            if (subject != null)
            {
                _query.SubjectId = subject.Id;
                _query.SubjectName = subject.Name;
            }

            QuestionTypeModel questionType = (QuestionTypeModel)QuestionTypeListBox.SelectedItem;
            if (questionType != null)
            {
                _query.Type = questionType.Type;
                _query.QuestionTypeName = questionType.Name;
            }

            // Suc is set even when no list has a selection.
            _query.Suc = true;

            Close();
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _query.Suc = false;

            this.Close();
        }

        #region 静态方法
        /// <summary>
        /// 显示
        /// </summary>
        public static QuestionQuery Show(Window owner, int stageId, int gradeId, int subjectId, QuestionType type, bool isTeacher = true)
        {
            try
            {
                QuestionQueryWindow win = new QuestionQueryWindow()
                {
                    Owner = owner,
                    _isTeacher = isTeacher,
                    _type = type,
                    _stageId = stageId,
                    _gradeId = gradeId,
                    _subjectId = subjectId
                };
                // Filled before showing so the type list already has the caller's type selected,
                // or index 0, "全部" with QuestionType.None, when that type is not listed.
                win.ConfigQuestionType();

                // ConfigQuestionType above does not use _query, so creating it afterwards is
                // enough.
                win._query = new QuestionQuery();
                win.ShowDialog();

                // Returned whether OK or Cancel closed the window; a close by another path leaves
                // Suc as the new QuestionQuery had it.
                return win._query;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);

                // On an exception a fresh query marked unsuccessful is returned instead.
                return new QuestionQuery { Suc = false };
            }
        }
        #endregion

        /// <summary>
        /// 配置题目类型
        /// </summary>
        private void ConfigQuestionType()
        {
            List<QuestionTypeModel> list = new List<QuestionTypeModel>();
            // Index 0 is the fallback selection for a caller type not found among these entries.
            list.Add(new QuestionTypeModel { Type = QuestionType.None, Name = "全部" });
            list.Add(new QuestionTypeModel { Type = QuestionType.SingleChoice, Name = "单项选择题" });
            list.Add(new QuestionTypeModel { Type = QuestionType.MultipleChoice, Name = "多项选择题" });
            list.Add(new QuestionTypeModel { Type = QuestionType.Subjective, Name = "主观题" });
            list.Add(new QuestionTypeModel { Type = QuestionType.SingleVote, Name = "单选投票题" });
            list.Add(new QuestionTypeModel { Type = QuestionType.MultipleVote, Name = "多选投票题" });
            list.Add(new QuestionTypeModel { Type = QuestionType.Survey, Name = "调查题" });
            list.Add(new QuestionTypeModel { Type = QuestionType.TrueOrFalse, Name = "判断题" });
            list.Add(new QuestionTypeModel { Type = QuestionType.Adventitious, Name = "不定项选择题" });
            list.Add(new QuestionTypeModel { Type = QuestionType.Comprehensive, Name = "综合题" });

            this.QuestionTypeListBox.ItemsSource = list;
            // Index 0 is set first as the default and then replaced by a match; for example, _type
            // SingleChoice ends with the item at index 1 selected.
            this.QuestionTypeListBox.SelectedIndex = 0;
            foreach (QuestionTypeModel model in list)
            {
                if (model.Type == _type)
                {
                    this.QuestionTypeListBox.SelectedItem = model;
                    break;
                }
            }
        }

        /// <summary>
        /// 学段选择改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Together with GradeListBox_OnSelectionChanged this cascades, so any stage change
            // also puts the subject at index 0.
            this.GradeListBox.SelectedIndex = 0;
        }

        /// <summary>
        /// 年级选择改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GradeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SubjectListBox.SelectedIndex = 0;
        }

        /// <summary>
        /// 发送请求（学生题目筛选条件）
        /// </summary>
        private void PostNewGetFilterByStudentQuestionCommand()
        {
            // The lists stay hidden and the waiting control shows its loading state until the
            // result handler runs.
            this.ListGrid.Visibility = System.Windows.Visibility.Collapsed;
            ShowListWaiting(true, true);

            CommandOfGetFilterByStudentQuestion cmd = new CommandOfGetFilterByStudentQuestion();
            // The current user's id is the only parameter sent.
            cmd.UriParam = App.UserConfigInfos().Id;
            cmd.NotifyResult += GetFilterByStudentQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 发送请求(老师的我的课程筛选条件)
        /// </summary>
        private void PostNewGetFilterByTeacherMyCourseCommand()
        {
            this.ListGrid.Visibility = System.Windows.Visibility.Collapsed;
            ShowListWaiting(true, true);

            CommandOfGetFilterByTeacherMyCourse cmd = new CommandOfGetFilterByTeacherMyCourse();
            cmd.UriParam = App.UserConfigInfos().Id;
            // Both requests share one result handler, so either must deliver a list of
            // StageFilterModel.
            cmd.NotifyResult += GetFilterByStudentQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        ///筛选条件加载返回结果
        /// </summary>
        /// <param name="cmd"></param>
        private void GetFilterByStudentQuestion_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // A disconnected failure closes the dialog; other failures switch the waiting
                // control to its non-loading state and show the error, with the lists still
                // hidden.
                if (cmd.Disconnected)
                {
                    this.Close();
                }
                else
                {
                    ShowListWaiting(true, false);
                    Toaster.Toast(cmd.GetErrorMessage());
                }
            }
            else
            {
                ShowListWaiting(false);
                this.ListGrid.Visibility = System.Windows.Visibility.Visible;

                IList<StageFilterModel> models = (IList<StageFilterModel>)cmd.Model;
                // FilterConvert.ConvertTo turns the server filter models into the stage items the
                // stage list displays.
                List<StageLevelModel> list = FilterConvert.ConvertTo(models);

                this.StageListBox.ItemsSource = list;
                // Index 0 is the default stage; a stage whose Id equals _stageId replaces it.
                this.StageListBox.SelectedIndex = 0;
                foreach (StageLevelModel stage in list)
                {
                    if (stage.Id == _stageId)
                    {
                        this.StageListBox.SelectedItem = stage;
                        break;
                    }
                }
                // Runs after the stage is chosen, so it searches the items the grade list holds at
                // that point; selecting the stage has just reset the grade to index 0, and a match
                // here replaces that. The subject loop below follows the same pattern.
                foreach (object item in this.GradeListBox.Items)
                {
                    GradeLevelModel grade = item as GradeLevelModel;
                    if (grade != null && grade.Id == _gradeId)
                    {
                        this.GradeListBox.SelectedItem = grade;
                        break;
                    }
                }
                foreach (object item in this.SubjectListBox.Items)
                {
                    SubjectLevelModel subject = item as SubjectLevelModel;
                    if (subject != null && subject.Id == _subjectId)
                    {
                        this.SubjectListBox.SelectedItem = subject;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 显示列表加载
        /// </summary>
        /// <param name="visible">是否可见</param>
        /// <param name="loading">是否正在加载</param>
        private void ShowListWaiting(bool visible, bool? loading = null)
        {
            // Passing no loading value leaves the waiting control's state unchanged and only
            // toggles its visibility, as the success path's ShowListWaiting(false) does.
            if (loading != null)
            {
                this.Waiting.SetLayoutState((bool)loading);
            }

            this.Waiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Waiting_OnTryLoad()
        {
        }
    }
}
