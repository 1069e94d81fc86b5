/*
 * A modal dialog for editing a question's name and its stage, grade and subject category. Show
 * seeds a QuestionMetadataCategory from the arguments, fills the name box and category label, and
 * shows the filter button only when logined is true. It then blocks in ShowDialog and returns that
 * same object, which OnOk, OnCancel and the category picker modify in place. Callers read Suc to
 * tell a confirmed edit from a cancel or a failure.
 */
using System;
using VeldaRel.Component.Control;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Common.Category;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VeldaRel.Views.Teacher.MyCourse.Question
{
    /// <summary>
    /// Adds the question name to the base category fields; Suc, which comes from the base, marks
    /// whether the user confirmed.
    /// </summary>
    public class QuestionMetadataCategory : CourseCategory
    {
        public string Name;
        public QuestionMetadataCategory()
        {

        }
    }
    /// <summary>
    /// QuestionMetadataWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionMetadataWindow : Window
    {
        /// <summary>
        /// This is the shared result object, created in Show before the dialog opens. Every handler
        /// writes into it, so it must exist before any button can be clicked.
        /// </summary>
        QuestionMetadataCategory _category;
        public QuestionMetadataWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left mouse button to be pressed, which this mouse-down handler
            // provides.
            DragMove();
        }

        private void OnFilterCourseAttribute(object sender, RoutedEventArgs e)
        {

            var courseCategory = CategorySelectionWindow.Show(Application.Current.MainWindow,
                                            _category.StageId,
                                            _category.GradeId,
                                            _category.SubjectId);
            // Only a confirmed selection overwrites the ids and names; a cancelled picker leaves
            // the current category as it was.
            if (courseCategory.Suc)
            {
                // The names are joined with no separator, matching the label text Show builds from
                // the same three parts.
                CategoryTextBlock.Text = courseCategory.StageName + courseCategory.GradeName + courseCategory.SubjectName;
                _category.StageId = courseCategory.StageId;
                _category.StageName = courseCategory.StageName;

                _category.GradeId = courseCategory.GradeId;
                _category.GradeName = courseCategory.GradeName;

                _category.SubjectId = courseCategory.SubjectId;
                _category.SubjectName = courseCategory.SubjectName;
            }
        }

        public static QuestionMetadataCategory Show(Window owner,
                                                      int stageId, string stageName,
                                                      int gradeId, string gradeName,
                                                      int subjectId, string subjectName,
                                                      string name, bool logined)
        {
            try
            {
                var win = new QuestionMetadataWindow
                {
                    Owner = owner,
                    _category = new QuestionMetadataCategory
                    {
                        StageId = stageId,
                        StageName = stageName,
                        GradeId = gradeId,
                        GradeName = gradeName,
                        SubjectId = subjectId,
                        SubjectName = subjectName,
                        Name = name
                    },
                    NameTexbox = { Text = name },
                    CategoryTextBlock = { Text = stageName + gradeName + subjectName },
                    FilterButton = { Visibility = logined ? Visibility.Visible : Visibility.Collapsed }
                };
                // Blocks until the window closes; the returned object holds whatever the handlers
                // wrote before closing.
                win.ShowDialog();
                return win._category;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                // Any exception during setup or display is shown, logged and turned into an
                // unconfirmed result, so callers need not catch.
                return new QuestionMetadataCategory { Suc = false };
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            string name = NameTexbox.Text;

            if (string.IsNullOrWhiteSpace(name))
            {
                Toaster.Toast(this, "名字不能为空!");
            }
            else
            {
                // The name is stored trimmed; whitespace-only input was already rejected above, so
                // the trimmed name is never empty.
                _category.Name = name.Trim();
                _category.Suc = true;
                Close();
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Only Suc is reset here. Category changes made through the picker remain in the
            // returned object, so callers must check Suc before using any field.
            _category.Suc = false;
            Close();
        }
    }
}
