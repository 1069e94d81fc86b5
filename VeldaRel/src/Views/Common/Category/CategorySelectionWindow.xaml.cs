/*
 * Modal dialog that lets the user pick a stage, a grade and a subject from a three-level tree
 * built out of PublicBusiness.StageGradeSubjectLinkageList, and returns the picks in a
 * CourseCategory. Show stores the ids to preselect and blocks in ShowDialog. On the first Loaded,
 * Init builds the tree and selects the stage. That selection cascades: the stage handler fills the
 * grade list and preselects the grade, and the grade handler fills the subject list and preselects
 * the subject. Each preselection happens only once. OnOk copies whatever is selected into
 * _category and marks it successful; OnCancel marks it unsuccessful.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Account;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.Views.Common.Category
{
    /// <summary>
    /// CategorySelectionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CategorySelectionWindow
    {
        #region 字段

        /// <summary>
        /// Stage nodes bound as the DataContext; each holds its grades, and each grade holds its
        /// subjects.
        /// </summary>
        private List<StageInfo> _stageInfos = new List<StageInfo>();
        /// <summary>
        /// Guards Init so that a repeated Loaded event does not rebuild the tree or reset
        /// _category.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Set once the grade preselection has run, so later stage changes no longer override the
        /// user's grade choice.
        /// </summary>
        private bool _isConfigGrade;
        /// <summary>
        /// Set once the subject preselection has run; the subject preselection waits for
        /// _isConfigGrade.
        /// </summary>
        private bool _isConfigSubject;
        /// <summary>
        /// Ids passed to Show and used only to find the items to preselect; an id with no match
        /// leaves that list unselected.
        /// </summary>
        private int _selectStageId;
        private int _selectGradeId;
        private int _selectSubjectId;
        /// <summary>
        /// Created in Init and returned by Show; OnOk and OnCancel only write into it.
        /// </summary>
        private CourseCategory _category;

        #endregion

        public CategorySelectionWindow()
        {
            InitializeComponent();
            Loaded += CategorySelectionWindow_Loaded;
        }

        private void CategorySelectionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_loaded)
                return;
            _loaded = true;
            Init(_selectStageId);
        }

        /// <summary>
        /// 当按下左键移动窗体
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // A list with no selection leaves the matching fields at the defaults of the new
            // CourseCategory.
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
            // Suc is set even if some lists have no selection, so callers must check the ids as
            // well.
            _category.Suc = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _category.Suc = false;
            Close();
        }

        #region 公开方法

        /// <summary>
        /// Returns after the dialog closes. On an exception it toasts, logs, and returns a fresh
        /// CourseCategory with the default Suc.
        /// </summary>
        public static CourseCategory Show(Window owner, int selectStageId, int selectGradeId, int selectSubjectId)
        {
            try
            {
                CategorySelectionWindow m = new CategorySelectionWindow()
                {
                    Owner = owner,
                    _selectGradeId = selectGradeId,
                    _selectSubjectId = selectSubjectId,
                    _selectStageId = selectStageId
                };
                m.ShowDialog();

                return m._category;
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                Log.LogHelper.WriteException(e);
                return new CourseCategory();
            }
        }

        #endregion

        // 初始化
        private void Init(int selectStageId)
        {
            _stageInfos = GetStageInfoList();
            _category = new CourseCategory();
            DataContext = _stageInfos;
            // Assigning an index of 0 or more raises StageListBox_OnSelectionChanged, which starts
            // the grade and subject cascade; -1 selects nothing.
            StageListBox.SelectedIndex = StageIndex(selectStageId);
        }

        // selectStageId
        private int StageIndex(int selectStageId)
        {
            if (_stageInfos == null)
                return -1;
            // Returns the first stage whose Id matches; for stage ids [3, 5] and selectStageId 5
            // the result is 1, and for 7 it is -1.
            return _stageInfos.FindIndex(t => t.Id == selectStageId);
        }

        // GetStageInfoList
        private List<StageInfo> GetStageInfoList()
        {
            List<StageInfo> stageInfos = new List<StageInfo>();
            // With no linkage data the dialog shows an empty stage list instead of failing.
            if (PublicBusiness.StageGradeSubjectLinkageList == null)
                return stageInfos;
            foreach (StageFilterModel stageFilter in PublicBusiness.StageGradeSubjectLinkageList)
            {
                int id = stageFilter.SchoolStageId;
                StageInfo stageInfo = new StageInfo()
                {
                    Id = id,
                    Name = PublicBusiness.GetStageName(id),
                };
                // The nested grade and subject lists are built eagerly here, so switching stages
                // later needs only an ItemsSource swap.
                stageInfo.Items = GetGradeInfoModelList(stageFilter.GradeList);
                stageInfos.Add(stageInfo);
            }
            return stageInfos;
        }

        /// <summary>
        /// GetGradeInfoModelList
        /// </summary>
        private ObservableCollection<GradeInfo> GetGradeInfoModelList(IList<GradeFilterModel> list)
        {
            ObservableCollection<GradeInfo> gradelist = new ObservableCollection<GradeInfo>();
            foreach (GradeFilterModel gradeFilter in list)
            {
                int id = gradeFilter.GradeId;
                GradeInfo gradeInfo = new GradeInfo()
                {
                    Id = id,
                    Name = PublicBusiness.GetGradeName(id)
                };
                gradeInfo.Items = GetSubjectInfoModelList(gradeFilter.SubjectList);
                gradelist.Add(gradeInfo);
            }
            return gradelist;
        }

        /// <summary>
        /// GetSubjectInfoModelList
        /// </summary>
        private ObservableCollection<SubjectInfoModel> GetSubjectInfoModelList(IList<SubjectFilterModel> list)
        {
            ObservableCollection<SubjectInfoModel> subjectList = new ObservableCollection<SubjectInfoModel>();
            foreach (SubjectFilterModel subjectFilter in list)
            {
                int id = subjectFilter.SubjectId;
                SubjectInfoModel subjectInfo = new SubjectInfoModel()
                {
                    Id = id,
                    Name = PublicBusiness.GetSubjectName(id)
                };
                subjectList.Add(subjectInfo);
            }
            return subjectList;
        }

        private void StageListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StageInfo stage = (StageInfo)StageListBox.SelectedItem;
            // The grade list is swapped on every stage change so it always shows the current
            // stage's grades; a null stage clears it.
            GradeListBox.ItemsSource = stage?.Items;
            if (_isConfigGrade)
                return;
            // Setting _isConfigGrade before the preselection matters: the grade SelectionChanged
            // raised by that assignment must see it true to run the subject preselection.
            GradeListBox.SelectedIndex = -1;
            _isConfigGrade = true;
            if (stage?.Items != null)
            {
                GradeListBox.SelectedIndex = IndexOf(stage.Items, _selectGradeId);
            }
        }
        private void GradeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GradeInfo grade = (GradeInfo)GradeListBox.SelectedItem;
            SubjectListBox.ItemsSource = grade?.Items;
            // Before the grade preselection, or after the subject one has run, only the subject
            // list is refreshed; the user's subject choice is never overwritten.
            if (!_isConfigGrade || _isConfigSubject)
                return;
            SubjectListBox.SelectedIndex = -1;
            _isConfigSubject = true;
            if (grade?.Items != null)
            {
                SubjectListBox.SelectedIndex = IndexOf(grade.Items, _selectSubjectId);
            }
        }
        /// <summary>
        /// Reads Id through dynamic because StageInfo, GradeInfo and SubjectInfoModel are matched
        /// only by property name; an item without Id throws at run time. For grades with Ids [10,
        /// 11, 12] and id 11 it returns 1.
        /// </summary>
        private int IndexOf<T>(IList<T> list, int id) where T : class
        {
            for (int i = 0; i < list.Count; i++)
            {
                dynamic o = list[i];
                if (o.Id == id)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
