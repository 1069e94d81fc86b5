/*
 * Modal dialog for choosing a school, stage, grade and subject from the teacher's school course
 * filter. Show stores the caller's ids, creates _query and blocks in ShowDialog. On the first
 * visibility, a background request fetches the filter. Its handler converts the result, fills the
 * school list and selects the caller's choice again, level by level from school down to subject.
 * The SelectionChanged handlers cascade: a new school resets the stage to its first item, a new
 * stage resets the grade, and a new grade resets the subject. OnOk copies each selected level into
 * _query.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Query
{
    /// <summary>
    /// Any level left unselected keeps an id of 0 and a null name. Suc is set to true only by OnOk
    /// in this window.
    /// </summary>
    public class PlanDesignQuery
    {
        public int SchoolId;

        public string SchoolName;

        public int StageId;

        public string StageName;

        public int GradeId;

        public string GradeName;

        public int SubjectId;

        public string SubjectName;

        public bool Suc;
    }

    /// <summary>
    /// 学案教学设计资源库查询界面
    /// </summary>
    public partial class PlanDesignQueryWindow
    {
        /// <summary>是否已经初始化过</summary>
        private bool _inited;

        private PlanDesignQuery _query;

        /// <summary>
        /// The caller's previous ids, read only when the filter result arrives to select the
        /// matching items again.
        /// </summary>
        private int _schoolId;
        private int _stageId;
        private int _gradeId;
        private int _subjectId;

        public PlanDesignQueryWindow()
        {
            InitializeComponent();
        }

        private void PlanDesignQueryWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_inited)
                return;
            // Becoming hidden never triggers the request.
            if (!((Boolean)e.NewValue))
                return;

            _inited = true;
            PostNewGetFilterByTeacherMySchoolCourseCommand();//教师备课助手-按学校查询
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        //选中
        private void OnOk(object sender, RoutedEventArgs e)
        {
            // These as casts give null for a missing selection or an item of another type, and the
            // matching fields are then left unset.
            var school = SchoolListBox.SelectedItem as SchoolLevelModel;
            if (school != null)
            {
                _query.SchoolId = school.Id;
                _query.SchoolName = school.Name;
            }
            var stage = StageListBox.SelectedItem as StageLevelModel;
            if (stage != null)
            {
                _query.StageId = stage.Id;
                _query.StageName = stage.Name;
            }

            var grade = GradeListBox.SelectedItem as GradeLevelModel;
            if (grade != null)
            {
                _query.GradeId = grade.Id;
                _query.GradeName = grade.Name;
            }
            var subject = SubjectListBox.SelectedItem as SubjectLevelModel;
            if (subject != null)
            {
                _query.SubjectId = subject.Id;
                _query.SubjectName = subject.Name;
            }

            _query.Suc = true;
            this.Close();
        }

        //取消
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _query.Suc = false;
            this.Close();
        }

        /// <summary>
        /// The object initializer sets the private ids before ShowDialog, where the visibility
        /// handler reads them. Exceptions are shown as a toast, logged, and returned as Suc false.
        /// </summary>
        public new static PlanDesignQuery Show(Window owner, int schoolId,int stageId, int gradeId, int subjectId)
        {
            try
            {
                var query = new PlanDesignQueryWindow { Owner = owner, _schoolId = schoolId, _stageId = stageId, _gradeId = gradeId, _subjectId = subjectId };

                query._query = new PlanDesignQuery();
                query.ShowDialog();

                return query._query;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return new PlanDesignQuery { Suc = false };
            }
        }

        /// <summary>
        /// Setting the index raises the next list's SelectionChanged when the selection actually
        /// changes. Changing the school can therefore reset stage, grade and subject in turn.
        /// </summary>
        private void SchoolListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StageListBox.SelectedIndex = 0;
        }

        private void StageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GradeListBox.SelectedIndex = 0;
        }

        private void GradeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SubjectListBox.SelectedIndex = 0;
        }


        /// <summary>
        /// 加载列表-教师备课助手-按学校查询
        /// </summary>
        private void PostNewGetFilterByTeacherMySchoolCourseCommand()
        {
            // Hidden keeps the list's layout space while the request runs, whereas Collapsed would
            // remove it.
            this.ListGrid.Visibility = Visibility.Hidden;
            this.ShowListWaiting(true, true);
            var command = new CommandOfGetFilterByTeacherMySchoolCourse
            {
                UriParam = new SchoolResourceQueryParams
                {
                    AccountId = App.UserConfigInfos().Id,
                    Type = (int)Bridger.SchoolResourceType.MySchoolCourse
                }
            };
            command.NotifyResult += GetFilterByTeacherMySchoolCourse_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void GetFilterByTeacherMySchoolCourse_NotifyResult(Business.Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Closing here leaves _query.Suc false, so Show reports no choice.
                if (cmd.Disconnected)
                {
                    Close();
                    return;
                }
                // Other failures keep the waiting control visible with its loading state off, and
                // the error is shown as a toast.
                this.ShowListWaiting(true,false);
                Toaster.Toast(cmd.GetErrorMessage());
                return;
            }

            this.ShowListWaiting(false);
            this.ListGrid.Visibility = Visibility.Visible;
            var list = cmd.Model as System.Collections.Generic.IList<SchoolFilterModel>;
            var dtSchool = FilterConvert.ConvertTo(list);
            SchoolListBox.ItemsSource = dtSchool;
            // Selecting the first school lets the cascade reset the lower levels to their first
            // items before the matching below runs.
            SchoolListBox.SelectedIndex = 0;
            // The caller's earlier choice is selected again at each level that still lists it.
            foreach (SchoolLevelModel school in SchoolListBox.Items)
            {
                if (school != null && school.Id == _schoolId) { SchoolListBox.SelectedItem = school; break; }
            }
            // Levels are matched top down, each one after the level above is settled. A selection
            // change resets the level below it, so a match made first at a lower level would be
            // overwritten.
            foreach (StageLevelModel stage in StageListBox.Items)
            {
                if (stage != null && stage.Id == _stageId) { StageListBox.SelectedItem = stage; break; }
            }
            foreach (GradeLevelModel grade in GradeListBox.Items)
            {
                if (grade != null && grade.Id == _gradeId) { GradeListBox.SelectedItem = grade; break; }
            }
            foreach (SubjectLevelModel subject in SubjectListBox.Items)
            {
                if (subject != null && subject.Id == _subjectId) { SubjectListBox.SelectedItem = subject; break; }
            }
        }


        /// <summary>显示列表等待图标</summary>
        /// <param name="visible"/>
        /// <param name="loading">加载中</param>
        private void ShowListWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
                this.Waiting.SetLayoutState(loading.Value);
            this.Waiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Waiting_OnTryLoad()
        {
        }
    }
}
