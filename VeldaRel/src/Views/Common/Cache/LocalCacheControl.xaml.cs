/*
 * Shows the locally cached courses bound to a CacheCourseListViewModel and plays a chosen course
 * in a PlayerViewer. The edit bar switches the list into multi-select mode, and after a
 * confirmation the selected view models are removed from the model. The player viewer is created
 * the first time a course is played and removed again when it raises Goback. The user type set
 * through SetLoginUserType is passed on to the player, and a button click raises Complete for the
 * host.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Course;
using System.Collections.Generic;
using System.Linq;
using VeldaRel.Views.Common.Messge;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Common.Play;
using VeldaRel.Views.Container;

namespace VeldaRel.Views.Common.Cache
{
    /// <summary>
    /// LocalCacheControl.xaml 的交互逻辑
    /// </summary>
    public partial class LocalCacheControl : UserControl
    {
        public LocalCacheControl()
        {
            InitializeComponent();
            // The model is initialised with the cache course manager before it becomes the
            // DataContext of the edit bar and the list.
            _viewModel.Init(App.CacheDradarelCourseManager());
            CacheNewEditBar.DataContext = _viewModel;
            CourseListBox.DataContext = _viewModel;
        }
        public void Dispose()
        {
            // Dispose can be called more than once: the null check and the null assignment mean
            // Uninitialize runs only on the first call.
            if (_viewModel != null)
            {
                _viewModel.Uninitialize();
                _viewModel = null;
            }
        }

        public void SetLoginUserType(DradarelClientType type)
        {
            _loginUserType = type;
        }

        #region UI相关函数
        private void NewEditBar_OnEdit()
        {
            // Entering edit mode turns on multi-select and clears the single-select choice, so
            // that item is not carried into the delete set.
            ChangeCourseListBoxSelectionMode(true);
            ResetClassCourseSelected();
        }
        private void NewEditBar_OnDelete()
        {
            // If the user declines, the method returns early: nothing is removed and the list
            // stays in multi-select mode.
            if (!UserMessageBox.Show(Application.Current.MainWindow, "所有选中的课件都会被删除。\n确定要删除吗？", "提示",
                        false, true))
            {
                return;
            }
            // The selection must be read and removed before ResetClassCourseSelected runs, because
            // setting SelectedIndex to -1 empties SelectedItems.
            DeleteLocalViewModel();
            ChangeCourseListBoxSelectionMode(false);
            ResetClassCourseSelected();
            CacheNewEditBar.Reset();
        }
        private void NewEditBar_OnFinish()
        {
            ChangeCourseListBoxSelectionMode(false);
        }
        private void DeleteLocalViewModel()
        {
            var items = CourseListBox.SelectedItems;
            // An empty selection deletes nothing, but the caller still leaves edit mode and resets
            // the bar.
            if (items == null || items.Count == 0) return;
            // Each selected item must be a CourseInfosViewModel, or Cast throws
            // InvalidCastException.
            var dradarelCourses = items.Cast<CourseInfosViewModel>().ToList();
            _viewModel.Remove(dradarelCourses);
        }
        private void ResetClassCourseSelected()
        {
            CourseListBox.SelectedIndex = -1;
        }
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            // Only Dradarel content is played; other content types are ignored.
            switch (info.ContentType)
            {
                case DradarelCourseContentType.Dradarel:
                    ShowPlayerViewer();
                    _playerViewer.OpenCourse(_loginUserType, info);
                    break;
            }
        }

        

        private void ShowPlayerViewer()
        {
            // Only one player viewer exists at a time; a later play reuses it and does not
            // subscribe Goback a second time.
            if (_playerViewer != null) return;
            _playerViewer = ViewManager.Instance().Add<PlayerViewer>();
            _playerViewer.Goback += PlayerViewer_OnGoback;
        }
        private void PlayerViewer_OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            HidePlayerViewer();
        }
        private void HidePlayerViewer()
        {
            if (_playerViewer == null) return;
            ViewManager.Instance().Remove(_playerViewer);
            // The Goback handler is removed before the reference is dropped, so the next
            // ShowPlayerViewer starts with a new viewer and one subscription.
            _playerViewer.Goback -= PlayerViewer_OnGoback;
            _playerViewer = null;
        }
        #endregion

        #region UI Event
        public event CompleteEventHandle Complete;
        protected virtual void OnComplete()
        {
            if (Complete != null)
                Complete();
        }
        #endregion

        #region 事件函数
        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the row's view model; a click on a button with any other Tag
            // is ignored.
            var viewModel = ((Button)sender).Tag as CourseInfosViewModel;
            if (viewModel == null) return;
            // Cached playback uses PlayType.Cache and sets NeedWatchLog to false.
            var info = new CoursePlayInfo
            {
                PlayType = PlayType.Cache,
                ContentType = viewModel.CourseContentType,
                Name = viewModel.Name,
                Course = viewModel.DradarelCourse,
                NeedWatchLog = false
            };
            OnPlayCourse(info);
        }
        private void ListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The delete count on the bar is only updated while it is in the Editing state;
            // selection changes in single-select mode leave it untouched.
            if (CacheNewEditBar.State == ToolbarState.Editing)
            {
                CacheNewEditBar.WillDeleteCount = CourseListBox.SelectedItems.Count;
            }
        }
        private void ChangeCourseListBoxSelectionMode(bool multi)
        {
            CourseListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            OnComplete();
        }
        #endregion

        #region 变量
        private PlayerViewer _playerViewer;
        private CacheCourseListViewModel _viewModel = new CacheCourseListViewModel();
        /// <summary>
        /// Stays Guest until SetLoginUserType is called, and this value is passed to OpenCourse.
        /// </summary>
        private DradarelClientType _loginUserType = DradarelClientType.Guest; 
        #endregion
    }
}
