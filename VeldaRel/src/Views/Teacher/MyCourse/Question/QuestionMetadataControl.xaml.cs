/*
 * Shows a question's metadata with inline renaming and category selection, gated by the CanEdit
 * and IsLogined dependency properties. The edit-button grid shows whenever CanEdit is true, while
 * the category grid needs both flags true; both change callbacks and Reset apply this same rule.
 * Renaming uses one button as a toggle: the first click opens a text box holding the current name,
 * and the second validates the input, writes the trimmed name to the QuestionDetailViewModel taken
 * from DataContext, saves it and raises Changed. Category selection opens a modal picker and saves
 * only when the picked values differ.
 */
using System.Windows;
using System.Windows.Controls;
using VeldaRel.ViewModel.Question;

namespace VeldaRel.Views.Teacher.MyCourse.Question
{
    /// <summary>
    /// QuestionMetadataControl.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionMetadataControl
    {
        /// <summary>
        /// Defaults to true, and WPF runs the change callback only on an actual change, so the
        /// default layout comes from the XAML until a value is set or Reset runs.
        /// </summary>
        public static readonly DependencyProperty CanEditProperty =
            DependencyProperty.Register("CanEdit", typeof(bool), typeof(QuestionMetadataControl),
                new PropertyMetadata(true, OnCanEditChanged));

        public bool CanEdit
        {
            get
            {
                return (bool)GetValue(CanEditProperty);
            }
            set
            {
                SetValue(CanEditProperty, value);
            }
        }

        private static void OnCanEditChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender == null || !(sender is QuestionMetadataControl)) return;

            var control = (QuestionMetadataControl)sender;
            var newValue = (bool)args.NewValue;

            if (newValue)
            {
                control.EditButtonGrid.Visibility = Visibility.Visible;
                // The category grid needs both flags, so IsLogined is rechecked here; e.g. CanEdit
                // true with IsLogined false shows the edit buttons but hides the category grid.
                control.SetCategoryGrid.Visibility = control.IsLogined ? Visibility.Visible : Visibility.Collapsed;
            }    
            else
            {
                control.EditButtonGrid.Visibility = Visibility.Collapsed;
                control.SetCategoryGrid.Visibility = Visibility.Collapsed;
            }
        }

        public static readonly DependencyProperty IsLoginedProperty =
            DependencyProperty.Register("IsLogined", typeof(bool), typeof(QuestionMetadataControl),
                new PropertyMetadata(true, OnIsLoginedChanged));

        public bool IsLogined
        {
            get
            {
                return (bool)GetValue(IsLoginedProperty);
            }
            set
            {
                SetValue(IsLoginedProperty, value);
            }
        }

        private static void OnIsLoginedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var control = sender as QuestionMetadataControl;
            if (control == null) return;

            var newValue = (bool)args.NewValue;

            // Reads CanEdit so that turning IsLogined on does not reveal the category grid on a
            // read-only control.
            if (newValue)
                control.SetCategoryGrid.Visibility = control.CanEdit ? Visibility.Visible : Visibility.Collapsed;
            else
            {
                control.SetCategoryGrid.Visibility = Visibility.Collapsed;
            }
        }

        #region Constructors

        public QuestionMetadataControl()
        {
            InitializeComponent();
        }
        #endregion Constructors

        #region Event Publish

        /// <summary>
        /// Raised only after a rename is saved, passing the changed view model; category changes do
        /// not raise it.
        /// </summary>
        public event ChangedEventHandle Changed;

        protected virtual void OnChanged(QuestionDetailViewModel model)
        {
            var handler = Changed;
            if (handler != null)
                handler(model);
        }
        #endregion

        private void OnEditQuestionName(object sender, RoutedEventArgs e)
        {
            // The text box's visibility doubles as the edit-mode flag: collapsed means this click
            // starts editing, visible means it commits.
            if (QuestionNameTextBox.Visibility == Visibility.Collapsed)
            {
                QuestionNameTextBox.Text = QuestionNameTextBlock.Text;
                EditQuestionNameButton.Content = "完成";
                QuestionNameTextBox.Visibility = Visibility.Visible;
            }
            else
            {
                var text = QuestionNameTextBox.Text;
                // Blank input shows a toast and returns while still in edit mode, so the user can
                // correct the name.
                if (string.IsNullOrWhiteSpace(text))
                {
                    VeldaRel.Common.Other.Toaster.Toast("名字不能为空!");
                    return;
                }

                QuestionNameTextBox.Visibility = Visibility.Collapsed;
                EditQuestionNameButton.Content = "编辑";
                // If DataContext is not a QuestionDetailViewModel, edit mode still closes but
                // nothing is saved or raised.
                var vm = DataContext as QuestionDetailViewModel;
                if (vm != null)
                    if (vm.Name != text)
                    {
                        vm.Name = text.Trim();
                        vm.SaveQuestionName();
                        OnChanged(vm);
                    }
            }
        }

        /// <summary>
        /// Leaves edit mode and discards any typed text, then reapplies the same visibility rule as
        /// the property callbacks.
        /// </summary>
        public void Reset()
        {
            QuestionNameTextBox.Visibility = Visibility.Collapsed;
            EditQuestionNameButton.Content = "编辑";

            if (CanEdit)
            {
                EditButtonGrid.Visibility = Visibility.Visible;
                SetCategoryGrid.Visibility = IsLogined ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                EditButtonGrid.Visibility = Visibility.Collapsed;
                SetCategoryGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void OnSetQuestionCategory(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as QuestionDetailViewModel;

            if (vm == null) return;

            // The picker opens preselected with the current ids; a false Suc means it was
            // cancelled and nothing changes.
            var cc = Common.Category.CategorySelectionWindow.Show(Application.Current.MainWindow, vm.StageId, vm.GradeId, vm.SubjectId);

            if (!cc.Suc) return;

            // All six ids and names must match to skip saving, so a change to any one of them
            // triggers a save.
            if (vm.StageId == cc.StageId && vm.StageName == cc.StageName &&
                vm.GradeId == cc.GradeId && vm.GradeName == cc.GradeName
                && vm.SubjectId == cc.SubjectId && vm.SubjectName == cc.SubjectName)
                return;

            // All six values are assigned before the single save call, so the category is saved as
            // one consistent set.
            vm.StageId = cc.StageId;
            vm.StageName = cc.StageName;
            vm.GradeId = cc.GradeId;
            vm.GradeName = cc.GradeName;
            vm.SubjectId = cc.SubjectId;
            vm.SubjectName = cc.SubjectName;
            vm.SaveQuestionCategory();
        }

    }
}
