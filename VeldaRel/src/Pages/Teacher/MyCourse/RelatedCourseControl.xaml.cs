/*
 * Shows a searchable, paged list of courses from one of two sources (cloud or school resource
 * pool) and raises events when the user picks a course to relate or a course to play. Every load
 * goes through a business command that carries a HandleType (FirstLoad, Refresh or IncreaseLoad).
 * The result handler for the source then resets or appends to the shared view model.
 * _courseSourceType decides which command is sent and which handler accepts results. _keyword is
 * fixed at search time and reused by every later page request.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using VeldaRel.Common;
using VeldaRel.Pages.RecordPlay;
using VeldaRel.IncrementalViewer;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Bridger;

namespace VeldaRel.Pages.Teacher.MyCourse
{
  public partial class RelatedCourseControl : UserControl
  {
    /// <summary>
    /// Single view model for both sources; it is reset on each first load, refresh and source
    /// switch, so it only ever holds courses of one source.
    /// </summary>
    private readonly RelatedCourseListViewModel _courseListViewModel = new RelatedCourseListViewModel();


    /// <summary>
    /// Drives which load and result-handler pair is active; results from the other source's
    /// commands are dropped when they arrive.
    /// </summary>
    private CourseSourceType _courseSourceType;
    /// <summary>
    /// Set only by Config (empty) and ToSearch (trimmed text), so refresh and paging keep the last
    /// searched keyword even if the box text changed since.
    /// </summary>
    private string _keyword;

    public RelatedCourseControl()
    {
      InitializeComponent();

      // Only the incremental viewer is bound to the view model; the rest of the control has no
      // DataContext set here.
      this.CourseIncrementalViewer.DataContext = _courseListViewModel;
    }

    private void OnCancel(object sender, RoutedEventArgs e)
    {
      this.Visibility = System.Windows.Visibility.Collapsed;

      // The first argument is false here and true when a course is picked, with a null course and
      // type None, so subscribers can tell a dismissal from a selection.
      OnRelateCourse(false, null, DradarelCourseLocationType.DradarelCourseLocationTypeNone);
    }

    private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        this.ToSearch();
      }
    }

    /// <summary>
    /// Returns the control to its start state each time it is shown: cloud source, no keyword,
    /// empty list, loading layout, then a page-1 cloud request.
    /// </summary>
    public void Config()
    {
      _courseSourceType = CourseSourceType.Cloud;
      _keyword = String.Empty;

      this._courseListViewModel.Reset();

      this.CloudCourseButton.IsChecked = true;

      ShowLoadStateLayout(LoadState.Loading);

      FirstLoadCloudCourseList();
    }

    private void ToSearch()
    {
      // An empty box yields an empty keyword, which the request sends as is.
      this._keyword = KeywordTextBox.Text.Trim();

      ShowLoadStateLayout(LoadState.Loading);

      // first load.
      this._courseListViewModel.Reset();

      if (_courseSourceType == CourseSourceType.Cloud)
      {
        FirstLoadCloudCourseList();
      }
      else
      {
        FirstLoadResourceCourseList();
      }
    }

    private void CourseIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
    {
      // SelectedIndex is -1 when nothing is selected, so the guard below keeps the panel open and
      // raises no event.
      int index = this.CourseIncrementalViewer.IncreaseListBox.SelectedIndex;
      if (index < 0) { return; }

      this.Visibility = System.Windows.Visibility.Collapsed;

      // Relies on the list box rows being in the same order as the view model's Items.
      CourseInfosViewModel courseInfo = this._courseListViewModel.Items[index];
      DradarelCourseLocationType type = DradarelCourseLocationType.DradarelCourseLocationTypeNone;

      // The location type comes from the toggle buttons, not _courseSourceType; if neither is
      // checked it stays None.
      if (this.CloudCourseButton.IsChecked == true)
      {
        type = DradarelCourseLocationType.DradarelCourseLocationTypeCloud;
      }
      else if (this.ResourceCourseButton.IsChecked == true)
      {
        type = DradarelCourseLocationType.DradarelCourseLocationTypeSchoolLibrary;
      }

      OnRelateCourse(true, courseInfo, type);
    }

    #region RelateCourse Event

    public event RelatedCourseEventHandle RelateCourse;
    protected virtual void OnRelateCourse(bool cancel, CourseInfosViewModel courseInfo, DradarelCourseLocationType type)
    {
      if (null != RelateCourse)
      {
        this.RelateCourse(cancel, courseInfo, type);
      }
    }

    #endregion

    #region Course LoadAction.
    /// <summary>
    /// Only Refresh and Increase are handled; any other LoadAction is ignored.
    /// </summary>
    private void CourseIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
    {
      switch (loadaction)
      {
        case LoadAction.Refresh:
          {
            CourseIncrement_OnRefresh();
            break;
          }

        case LoadAction.Increase:
          {
            CourseIncrement_OnIncrease();
            break;
          }
      }
    }

    private void CourseIncrement_OnRefresh()
    {
      if (this._courseSourceType == CourseSourceType.Cloud)
      {
        RefreshLoadCloudCourseList();
      }
      else
      {
        RefreshLoadResourceCourseList();
      }
    }

    private void CourseIncrement_OnIncrease()
    {
      if (this._courseSourceType == CourseSourceType.Cloud)
      {
        IncreaseLoadCloudCourseList();
      }
      else
      {
        IncreaseLoadResourceCourseList();
      }
    }

    /// <summary>
    /// Restarts a first load for the current source with the loading layout shown.
    /// </summary>
    private void OnTryLoadCourseList()
    {
      this.ShowLoadStateLayout(LoadState.Loading);

      if (this._courseSourceType == CourseSourceType.Cloud)
      {
        FirstLoadCloudCourseList();
      }
      else
      {
        FirstLoadResourceCourseList();
      }
    }

    private void FirstLoadCloudCourseList()
    {
      // first load.
      CourseIncrementalViewer.Reset();

      // First load and refresh both ask for page 1 with the view model's page size.
      PostNewGetCloudCourseListCommand(HandleType.FirstLoad, 1, this._courseListViewModel.OnePageSize);
    }

    private void RefreshLoadCloudCourseList()
    {
      PostNewGetCloudCourseListCommand(HandleType.Refresh, 1, this._courseListViewModel.OnePageSize);
    }

    private void IncreaseLoadCloudCourseList()
    {
      // Requests the page after the view model's current PageIndex, e.g. PageIndex 2 gives a
      // request for page 3.
      PostNewGetCloudCourseListCommand(HandleType.IncreaseLoad, _courseListViewModel.PageIndex + 1, this._courseListViewModel.OnePageSize);
    }

    private void PostNewGetCloudCourseListCommand(HandleType type, int pageIndex, int pageSize)
    {
      // A new command is built per request, with its own NotifyResult subscription, so each result
      // reaches the handler once.
      var cmd = new CommandOfGetRelevantCloudCourseList()
      {
        HandleType = type,
        DeliveryParam = new CloudCourseParams
        {
          PageIndex = pageIndex,
          PageSize = pageSize,
          TeacherId = App.UserConfigInfos().Id,
          KeyWord = this._keyword
        }
      };
      cmd.NotifyResult += this.CloudCourseList_NotifyResult;

      BusinessCommandManager.Start(cmd);
    }

    private void CloudCourseList_NotifyResult(Business.Command cmd)
    {
      // A result that arrives after the user switched to the resource source is discarded without
      // touching the viewer or list.
      if (this._courseSourceType != CourseSourceType.Cloud) { return; }

      // Post result to incrementalViewer.
      this.CourseIncrementalViewer.Notify(cmd.LoadResult);

      // Load failed.
      if (cmd.LoadResult == LoadResult.Failed)
      {
        // Only a failed first load replaces the list with the failed layout; a failed refresh or
        // page load keeps the items already shown and only toasts.
        if (cmd.HandleType == HandleType.FirstLoad)
        {
          ShowLoadStateLayout(LoadState.Failed);
        }

        ToastMessage(cmd.GetErrorMessage());
      }
      // Success
      else
      {
        // The success model is cast to a paged list of cloud items; a different model type would
        // throw here.
        var courseListModel = ((Util.Paged.PagedList<CloudCourseListItemModel>)cmd.Model).Items;
        switch (cmd.HandleType)
        {
          case HandleType.FirstLoad:
            {
              // The success layout is shown even when the page is empty; the toast below then
              // tells the user there are no courses.
              ShowLoadStateLayout(LoadState.Success);

              // Remove old.
              this._courseListViewModel.Reset();

              if (null == courseListModel || courseListModel.Count == 0)
              {
                ToastMessage("暂无课件列表.");
                return;
              }

              this._courseListViewModel.AddCourseList(courseListModel, CourseTemplateType.Cloud);

              return;
            }

          // Refresh replaces the whole list with page 1.
          case HandleType.Refresh:
            {
              // Remove old.
              this._courseListViewModel.Reset();

              this._courseListViewModel.AddCourseList(courseListModel, CourseTemplateType.Cloud);

              break;
            }

          // Page loads append, so earlier pages stay visible.
          case HandleType.IncreaseLoad:
            {
              this._courseListViewModel.AddCourseList(courseListModel, CourseTemplateType.Cloud);

              break;
            }

          default: return;
        }
      }
    }

    /// <summary>
    /// Mirrors the cloud first load but uses the resource-pool command and parameters.
    /// </summary>
    private void FirstLoadResourceCourseList()
    {
      // first load.
      CourseIncrementalViewer.Reset();

      PostNewGetResourceCourseListCommand(HandleType.FirstLoad, 1, _courseListViewModel.OnePageSize);
    }

    private void RefreshLoadResourceCourseList()
    {
      PostNewGetResourceCourseListCommand(HandleType.Refresh, 1, _courseListViewModel.OnePageSize);
    }

    private void IncreaseLoadResourceCourseList()
    {
      PostNewGetResourceCourseListCommand(HandleType.IncreaseLoad, _courseListViewModel.PageIndex + 1, _courseListViewModel.OnePageSize);
    }

    private void PostNewGetResourceCourseListCommand(HandleType type, int pageIndex, int pageSize)
    {
      var cmd = new CommandOfGetRelevantResourceCourseList()
      {
        HandleType = type,
        DeliveryParam = new ResourcePoolCourseParams
        {
          PageIndex = pageIndex,
          PageSize = pageSize,
          TeacherId = App.UserConfigInfos().Id,
          KeyWord = this._keyword
        }
      };
      cmd.NotifyResult += this.ResourceCourseList_NotifyResult;

      BusinessCommandManager.Start(cmd);
    }

    private void ResourceCourseList_NotifyResult(Business.Command cmd)
    {
      // Same stale-source guard as the cloud handler, checked against Resource.
      if (this._courseSourceType != CourseSourceType.Resource) { return; }

      // Post result to incrementalViewer.
      this.CourseIncrementalViewer.Notify(cmd.LoadResult);

      // Load failed.
      if (cmd.LoadResult == LoadResult.Failed)
      {
        if (cmd.HandleType == HandleType.FirstLoad)
        {
          ShowLoadStateLayout(LoadState.Failed);
        }

        ToastMessage(cmd.GetErrorMessage());
      }
      // Success
      else
      {
        IList<SchoolCourseListItemModel> courseListModel;
        switch (cmd.HandleType)
        {
          case HandleType.FirstLoad:
            ShowLoadStateLayout(LoadState.Success);

            // Each case casts the model itself, so a failed result never reaches these casts.
            courseListModel = ((Util.Paged.PagedList<SchoolCourseListItemModel>)cmd.Model).Items;

            _courseListViewModel.Reset();

            if (null == courseListModel || courseListModel.Count == 0)
            {
              ToastMessage("暂无课件列表.");
              return;
            }

            _courseListViewModel.AddSchoolCourseList(courseListModel);

            return;

          case HandleType.Refresh:
            var refreshModel = ((Util.Paged.PagedList<SchoolCourseListItemModel>)cmd.Model).Items;

            _courseListViewModel.Reset();
            _courseListViewModel.AddSchoolCourseList(refreshModel);

            break;

          case HandleType.IncreaseLoad:
            IList<SchoolCourseListItemModel> increaseModel = ((Util.Paged.PagedList<SchoolCourseListItemModel>)cmd.Model).Items;

            _courseListViewModel.AddSchoolCourseList(increaseModel);

            break;

          default: return;
        }
      }
    }

    #endregion


    #region
    
    private void ToastMessage(string message)
    {
      Toaster.Toast(this, message);
    }

    private void ShowCourseListLayout(bool visible)
    {
      CourseIncrementalViewer.Visibility = (visible ? Visibility.Visible : Visibility.Collapsed);
    }

    /// <summary>
    /// When loading is null the waiting panel keeps its current inner state and only its visibility
    /// changes.
    /// </summary>
    private void ShowCourseListWaiting(bool visible, bool? loading = null)
    {
      if (loading.HasValue)
      {
        this.CourseListWaiting.SetLayoutState(loading.Value);
      }

      this.CourseListWaiting.Visibility = (visible ? Visibility.Visible : Visibility.Collapsed);
    }

    /// <summary>
    /// Loading and Failed both hide the list and show the waiting panel (spinner or failed state);
    /// Success shows the list and hides the panel.
    /// </summary>
    private void ShowLoadStateLayout(LoadState state)
    {
      switch (state)
      {
        case LoadState.Loading:
          {
            // hide first.
            ShowCourseListLayout(false);

            ShowCourseListWaiting(true, true);

            break;
          }

        case LoadState.Failed:
          {
            ShowCourseListLayout(false);

            ShowCourseListWaiting(true, false);

            break;
          }

        case LoadState.Success:
          {
            ShowCourseListLayout(true);

            ShowCourseListWaiting(false);

            break;
          }
      }
    }

    /// <summary>
    /// Resets the list before switching source so items of the old source are never shown under the
    /// new one.
    /// </summary>
    private void OnSelectCloudCourse(object sender, RoutedEventArgs e)
    {
      this._courseListViewModel.Reset();

      _courseSourceType = CourseSourceType.Cloud;

      this.ShowLoadStateLayout(LoadState.Loading);

      FirstLoadCloudCourseList();
    }

    private void OnSelectSchoolCourse(object sender, RoutedEventArgs e)
    {
      this._courseListViewModel.Reset();

      _courseSourceType = CourseSourceType.Resource;

      this.ShowLoadStateLayout(LoadState.Loading);

      FirstLoadResourceCourseList();
    }

    private void OnPlayCourse(object sender, RoutedEventArgs e)
    {
      // The button's Tag carries the row's view model; a missing or other-typed Tag makes the
      // click do nothing.
      var course = ((Button)sender).Tag as CourseInfosViewModel;
      if (null == course) return;

      if (course.TemplateType == CourseTemplateType.Cloud)
      {
        // Cloud items play by Id plus Guid. School items get an empty Guid. Both use class 0, no
        // DradarelCourse, and are marked as related previews without watch logging.
        DoPlayCourse(PlayType.Cloud, course.CourseContentType, course.Name, null, 0, course.Id, course.Guid, false);
      }
      else
      {
        DoPlayCourse(PlayType.Resource, course.CourseContentType, course.Name, null, 0, course.Id, String.Empty, false);
      }
    }

    /// <summary>
    /// Every play request from this control is flagged as a related course with watch logging off,
    /// whatever the caller passes.
    /// </summary>
    private void DoPlayCourse(PlayType type, DradarelCourseContentType contentType, string name, DradarelCourse course, int classId, int courseId, string guid, bool isNewCourse)
    {
      CoursePlayInfo info = new CoursePlayInfo()
      {
        PlayType = type,
        ContentType = contentType,
        Name = name,
        Course = course,
        ClassId = classId,
        CourseId = courseId,
        Guid = guid,
        IsNewCourse = isNewCourse,
        IsRelatedCourse = true,
        NeedWatchLog = false
      };

      OnPlayCourse(info);
    }

    #region PlayCourse Event

    public event PlayCourseEventHandle PlayCourse;
    /// <summary>
    /// Raised synchronously; with no subscribers the play request is dropped.
    /// </summary>
    protected virtual void OnPlayCourse(CoursePlayInfo info)
    {
      if (null != PlayCourse)
      {
        this.PlayCourse(info);
      }
    }

    #endregion

    private void PlayButton_StylusDown(object sender, StylusDownEventArgs e)
    {
      // Marking the stylus-down as handled stops it from routing further up to the button's
      // ancestors.
      e.Handled = true;
    }

    #endregion
  }
}
