/*
 * Shows a question's name and category with editing controls, working on a QuestionDetailViewModel
 * taken from DataContext. Two dependency properties, both true by default, decide what can be
 * edited. CanEdit shows the edit buttons, and the category button appears only when CanEdit and
 * IsLogined are both true, a rule that both change callbacks and Reset apply. One button toggles a
 * rename text box, saves through the model and raises Changed; choosing a category opens a
 * selection window and saves only when something differs.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;

namespace VeldaRel.Pages.Common
{
    using System.Windows;
    using System.Windows.Controls;

    using Business;
    using Business.Params;
    using Common;
    using Gat.Controls;
    using Microsoft.Win32;


    /// <summary>
    /// QuestionMetadataControl.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionMetadataControl : UserControl
    {

        public QuestionMetadataControl()
        {
            InitializeComponent();

        }

        public bool CanEdit
        {
            get { return (bool)GetValue(CanEditProperty); }
            set
            {
                SetValue(CanEditProperty, value);
            }
        }

        public static readonly DependencyProperty CanEditProperty =
            DependencyProperty.Register("CanEdit", typeof(bool), typeof(QuestionMetadataControl), new PropertyMetadata(true, OnCanEditChanged));

        /// <summary>
        /// The category grid depends on both properties, so this callback reads IsLogined while
        /// OnIsLoginedChanged reads CanEdit. For example, CanEdit becoming true while IsLogined is
        /// false shows the edit buttons but keeps the category button collapsed.
        /// </summary>
        private static void OnCanEditChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is QuestionMetadataControl)
            {
                var s = (QuestionMetadataControl)sender;
                var visible = (bool)args.NewValue;
                if (visible)
                {
                    s.EditButtonGrid.Visibility = Visibility.Visible;
                    s.SetCategoryGrid.Visibility = s.IsLogined ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    s.EditButtonGrid.Visibility = Visibility.Collapsed;
                    s.SetCategoryGrid.Visibility = Visibility.Collapsed;
                }
            }
        }

        public bool IsLogined
        {
            get { return (bool)GetValue(IsLoginedProperty); }
            set
            {
                SetValue(IsLoginedProperty, value);
            }
        }

        public static readonly DependencyProperty IsLoginedProperty =
            DependencyProperty.Register("IsLogined", typeof(bool), typeof(QuestionMetadataControl), new PropertyMetadata(true, OnIsLoginedChanged));

        /// <summary>
        /// Mirrors OnCanEditChanged for the category grid only and leaves the edit button grid as
        /// it is.
        /// </summary>
        private static void OnIsLoginedChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var s = sender as QuestionMetadataControl;
            if (sender == null) return;
            var visible = (bool)args.NewValue;
            if (visible)
            {
                s.SetCategoryGrid.Visibility = s.CanEdit ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                s.SetCategoryGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// One button both starts and finishes the edit, depending on whether the text box is
        /// collapsed. On finish a blank name is rejected with a toast and the box stays open.
        /// Otherwise the box closes, and the name is trimmed, saved and reported through Changed
        /// only when the untrimmed text differs from the model's current name.
        /// </summary>
        private void OnEditQuestionName(object sender, RoutedEventArgs e)
        {
            if (this.QuestionNameTextBox.Visibility == Visibility.Collapsed)
            {
                this.QuestionNameTextBox.Text = this.QuestionNameTextBlock.Text;
                this.EditQuestionNameButton.Content = "完成";
                this.QuestionNameTextBox.Visibility = Visibility.Visible;
            }
            else
            {
                var newName = this.QuestionNameTextBox.Text;
                if (string.IsNullOrWhiteSpace(newName))
                {
                    Toaster.Toast("名字不能为空!");
                }
                else
                {
                    this.QuestionNameTextBox.Visibility = Visibility.Collapsed;
                    this.EditQuestionNameButton.Content = "编辑";
                    QuestionDetailViewModel model = this.DataContext as QuestionDetailViewModel;
                    if (model != null)
                        if (model.Name != newName)
                        {
                            model.Name = newName.Trim();
                            model.SaveQuestionName();
                            this.OnChanged(model);
                        }
                }
            }
        }

        /// <summary>
        /// Nothing happens without a QuestionDetailViewModel in DataContext. The selection window
        /// opens over the main window with the current ids. Its result is applied only when it
        /// reports success and at least one id or name differs, and then all six fields are copied
        /// before a single SaveQuestionCategory call.
        /// </summary>
        private void OnSetQuestionCategory(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as QuestionDetailViewModel;
            if (model == null)
            {
                return;
            }

            var category = CategorySelectionWindow.Show(Application.Current.MainWindow, model.StageId, model.GradeId, model.SubjectId);
            if (category.Suc &&
                (model.StageId != category.StageId ||
                    model.StageName != category.StageName ||
                    model.GradeId != category.GradeId ||
                    model.GradeName != category.GradeName ||
                    model.SubjectId != category.SubjectId ||
                    model.SubjectName != category.SubjectName))
            {
                model.StageId = category.StageId;
                model.StageName = category.StageName;
                model.GradeId = category.GradeId;
                model.GradeName = category.GradeName;
                model.SubjectId = category.SubjectId;
                model.SubjectName = category.SubjectName;
                model.SaveQuestionCategory();
            }
        }

        /// <summary>
        /// 发生改变时
        /// </summary>
        public event ChangedEventHandle Changed;

        /// <summary>
        /// Copying the delegate before testing it keeps the call from reaching a handler list that
        /// was emptied in between.
        /// </summary>
        protected virtual void OnChanged(QuestionDetailViewModel model)
        {
            var handle = Changed;
            if (handle != null) handle(model);
        }

        /// <summary>
        /// 外围调用此方法
        /// </summary>
        public void Reset()
        {
            // Closes any open name edit without saving and reapplies the CanEdit and IsLogined
            // visibility rule, so a reused control starts in display mode.
            this.QuestionNameTextBox.Visibility = Visibility.Collapsed;
            this.EditQuestionNameButton.Content = "编辑";
            if (this.CanEdit)
            {
                this.EditButtonGrid.Visibility = Visibility.Visible;
                this.SetCategoryGrid.Visibility = this.IsLogined ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                this.EditButtonGrid.Visibility = Visibility.Collapsed;
                this.SetCategoryGrid.Visibility = Visibility.Collapsed;
            }
        }
    }
}
