/*
 * Lets a user edit a name and a stage/grade/subject category in a modal dialog, then returns the
 * result. Show seeds a private category object from its arguments, fills the controls and blocks
 * in ShowDialog. The filter, OK and cancel handlers change that same object, and Show returns it
 * once the window closes. OK sets Suc to true only for a non-blank name, and cancel sets it to
 * false. If setup or display throws, the error is toasted and logged, and a new category with Suc
 * false is returned.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.Common;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    public class QuestionMetadataCategory : CourseCategory
    {
        public string Name;
    }

    /// <summary>
    /// QuestionMetadataWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionMetadataWindow
    {
        /// <summary>
        /// Show creates this before ShowDialog, and the handlers use it without a null check, so
        /// the window is meant to be opened through Show.
        /// </summary>
        private QuestionMetadataCategory _category;

        public QuestionMetadataWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WPF's DragMove works only while the left mouse button is down, which this handler's
            // event guarantees.
            DragMove();
        }

        private void OnFilterCourseAttribute(object sender, RoutedEventArgs e)
        {
            var category = CategorySelectionWindow.Show(Application.Current.MainWindow, _category.StageId,
                _category.GradeId, _category.SubjectId);
            // On a cancelled selection the previous category values and label stay unchanged.
            if (!category.Suc) return;

            // The names are joined with no separator, the same way Show builds the label.
            CategoryTextBlock.Text = category.StageName + category.GradeName + category.SubjectName;
            _category.StageId = category.StageId;
            _category.StageName = category.StageName;
            _category.GradeId = category.GradeId;
            _category.GradeName = category.GradeName;
            _category.SubjectId = category.SubjectId;
            _category.SubjectName = category.SubjectName;
        }

        public static QuestionMetadataCategory Show(Window owner, int stageId, string stageName, int gradeId,
            string gradeName, int subjectId, string subjectName, string name, bool logined)
        {
            try
            {
                var window = new QuestionMetadataWindow {Owner = owner}
                    ;
                window._category = new QuestionMetadataCategory
                {
                    StageId = stageId,
                    StageName = stageName,
                    GradeId = gradeId,
                    GradeName = gradeName,
                    SubjectId = subjectId,
                    SubjectName = subjectName,
                    Name = name
                };
                window.NameTexbox.Text = name;
                window.CategoryTextBlock.Text = stageName + gradeName + subjectName;
                window.FilterButton.Visibility = logined ? Visibility.Visible : Visibility.Collapsed;
                window.ShowDialog();
                return window._category;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return new QuestionMetadataCategory{Suc = false};
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            var name = NameTexbox.Text;
            if (string.IsNullOrWhiteSpace(name))
            {
                Toaster.Toast(this, "名字不能为空!");
                return;
            }
            // The name is trimmed, so an input of " Algebra " is stored as "Algebra".
            _category.Name = name.Trim();
            _category.Suc = true;

            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _category.Suc = false;
            Close();
        }
    }
}
