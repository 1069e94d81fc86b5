/*
 * Lists the classes a course is published to, each with its own publish time, and adds a batch
 * mode in which several classes are selected and given one time from BatchSetTimeWindow. The list
 * view model is bound to the grid in the constructor and owns both Items and FixedItems; the
 * public methods pass class lists in and out through it. SetBatchState switches the list box
 * between single and multiple selection and keeps the button caption, the select-all check box and
 * the set-time button in step. OnBatchSetTime reads that caption to decide which way to switch.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.Params;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.Views.Teacher.MyCourse.Course
{
    /// <summary>
    /// BatchTimeClassListControl.xaml 的交互逻辑
    /// </summary>
    public partial class BatchTimeClassListControl
    {
        public BatchTimeClassListControl()
        {
            InitializeComponent();
            PublishClassListGrid.DataContext = _classListViewModel;
        }

        /// <summary>
        /// Batch mode is left before NotifyAddClass is raised, so the add flow starts from single
        /// selection with nothing selected.
        /// </summary>
        private void OnSelectPublishClassList(object sender, RoutedEventArgs e)
        {
            SetBatchState(false);
            OnNotifyAddClass();
        }

        /// <summary>
        /// Set while the selection handler updates the check box, so the Checked or Unchecked event
        /// this raises does not select or clear every item in turn.
        /// </summary>
        private bool _userSet;
        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (_userSet)
                return;
            ClassListBox.SelectAll();
        }

        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (_userSet)
                return;
            ClassListBox.UnselectAll();
        }

        private void ClassListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only batch mode (multiple selection) drives the set-time button and the check box;
            // in single mode, selection changes are ignored here.
            if (ClassListBox.SelectionMode!=SelectionMode.Multiple)
                return;
            var classes = ClassListBox.SelectedItems;
            int? count = classes?.Count;
            SetTimeButton.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
            _userSet = true;
            // The check box is ticked only when every item is selected: 3 of 3 ticks it, while 2
            // of 3 unticks it and, because _userSet is true, leaves the selection as it is. A null
            // count compares unequal and unticks it.
            ClassSelectCheckBox.IsChecked = count == _classListViewModel.Items.Count;
            _userSet = false;
        }

        private void OnBatchSetTime(object sender, RoutedEventArgs e)
        {
            string txt = (string) BatchSetTimeButton.Content;
            // The caption acts as the mode flag: while it reads "批量设置时间" a click enters batch
            // mode, and any other caption ("完成") leaves it.
            SetBatchState(txt == "批量设置时间");
        }

        public void SetBatchState(bool set)
        {
            if (set)
            {
                ClassListBox.SelectionMode = SelectionMode.Multiple;
                ClassListBox.SelectAll();
                BatchSetTimeButton.Content = "完成";
                ClassSelectCheckBox.Visibility = Visibility.Visible;
                SetTimeButton.Visibility = Visibility.Visible;
                ClassSelectCheckBox.IsChecked = true;
            }
            else
            {
                ClassSelectCheckBox.Visibility = Visibility.Collapsed;
                ClassListBox.SelectionMode = SelectionMode.Single;
                // An index of -1 clears the selection left over from batch mode.
                ClassListBox.SelectedIndex = -1;
                BatchSetTimeButton.Content = "批量设置时间";
                SetTimeButton.Visibility = Visibility.Collapsed;
            }
        }

        private void OnSetTime(object sender, RoutedEventArgs e)
        {
            // Null means the dialog was cancelled, so no times change and batch mode stays on.
            var dateTime = BatchSetTimeWindow.Show();
            if (dateTime == null)
                return;
            IList classes = ClassListBox.SelectedItems;
            foreach (var item in classes.OfType<PublishClassInfosViewModel>())
            {
                // Each selected class is matched by Id. The first match in Items and the first
                // match in FixedItems both get the new time, so a class that is in both lists
                // stays consistent.
                foreach (var t1 in _classListViewModel.Items.Where(t1=>t1.Id==item.Id))
                {
                    t1.PublishTime = dateTime.Value;
                    break;
                }
                foreach (var t2 in _classListViewModel.FixedItems.Where(t2=>t2.Id==item.Id))
                {
                    t2.PublishTime = dateTime.Value;
                    break;
                }
            }
            SetBatchState(false);
        }

        public void Reset()
        {
            _classListViewModel.Reset();
        }

        private readonly PublishClassListViewModel _classListViewModel =
            new PublishClassListViewModel();

        public void SetFixedItems(System.Collections.Generic.IList<PublishClassInfos> classList)
        {
            _classListViewModel.SetFixedClassList(classList);
        }

        public System.Collections.Generic.IList<ClassPublishTime> GetClassList()
        {
            return _classListViewModel.GetClassList();
        }
        
        public void AddClassList(System.Collections.Generic.IList<ClassInfosViewModel> classList)
        {
            _classListViewModel.AddPublishClassList(classList);
            // Scrolls to the last item so newly appended classes come into view; an empty list is
            // not scrolled.
            var count = _classListViewModel.Items.Count;
            if (count > 0)
            {
                ClassListBox.ScrollIntoView(_classListViewModel.Items[count - 1]);
            }

        }

        public event NotifyAddClassEventHandle NotifyAddClass;
        protected virtual void OnNotifyAddClass()
        {
            NotifyAddClass?.Invoke();
        }
    }
}
