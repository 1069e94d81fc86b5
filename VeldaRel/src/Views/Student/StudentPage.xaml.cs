/*
 * Hosts the student's main page: a tab control whose contents are built lazily on first selection,
 * plus overlay views for the local cache, message center and in-class test activity, which are
 * added and removed through the ViewManager singleton. Loaded and Dispose work as a pair guarded
 * by _added, so handlers on the DradarelInClassStudent singleton are bound once per load and
 * removed on dispose. The singleton's own initialisation runs only on the first load. In-class
 * state and question events are logged and passed on to the test-activity overlay when it exists.
 * While that overlay or the cache overlay is shown, the learning-statistics control is collapsed,
 * and it is made visible again when the overlay closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Common;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Utils;
using VeldaRel.Views.Common.ClassTest.Student;
using VeldaRel.Views.Common.More;
using VeldaRel.Views.Common.MsgCenter;
using VeldaRel.Views.Container;
using VeldaRel.Views.Student.LearnStat;
using VeldaRel.Views.Student.MyClass;
using VeldaRel.Views.Student.WrongQuestion;
using VeldaRel.Bridger.Common;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.Views.Common.Cache;
using VeldaRel.Views.Common.Guide;
using VeldaRel.Views.Common.Notice;
using Gat.Controls;
using MessageBox = Gat.Controls.MessageBox;

namespace VeldaRel.Views.Student {
  public partial class StudentPage : UserControl, IContentViewer, IMainFrame {
    /// <summary>
    /// True between a handled Loaded and the next Dispose; each method returns early when the flag
    /// already has the value it would set, so repeated Loaded events never subscribe the handlers
    /// twice.
    /// </summary>
    private bool _added;

    /// <summary>
    /// Set on the first Loaded and never reset, so the notice flag, logo and in-class singleton are
    /// set up only once, even after Dispose and a later reload.
    /// </summary>
    private bool _inited;
    private StudentMyClassControl _studentMyClassControl;
    private WrongQuestionCollectionControl _wrongQuestionsControl;
    private LearnStatControl _statControl;

    private LocalCacheControl _localCacheControl;
    private MessageCenterControl _msgCenterControl;

    private StudentTestActivityControl _studentTestActivityControl;

    public StudentPage() {
      InitializeComponent();
    }

    public void Dispose() {
      if (!_added)
        return;
      _added = false;
      HideMsgCenterControl();

      // In web play mode the tab controls are kept; otherwise they are released here and rebuilt
      // on the next tab selection.
      if (!App.IsWebPlay) {
        HideMyClassControl();
        HideWrongQuestionsControl();
        HideLearnStatControl();
      }

      UnbindInClassStudentEvent();
    }

    private void StudentPage_OnLoaded(object sender, RoutedEventArgs e) {
      if (_added)
        return;
      _added = true;

      if (!_inited) {
        _inited = true;
        SetNewNeMsg(UserConfigInfos.Instance().HasNewNotice);
        SetLogoImage();
        // The question manager is handed to the singleton before Init, which receives a per-user
        // activity path made from the base user path, the user Id and the activity subpath.
        DradarelInClassStudent.Instance().SetQuestionManager(App.CacheDradarelCourseManager().QuestionLibrary());
        DradarelInClassStudent.Instance().Init(SitePathConst.BaseUserPath + UserConfigInfos.Instance().Id + SitePathConst.BaseUserStudentActivityPath, UserConfigInfos.Instance().Id);
      }

      // Bound on every load and undone by UnbindInClassStudentEvent in Dispose.
      BindInClassStudentEvent();
      App.ContentViewer = this;
    }

    private void SetLogoImage() {
      Utils.ImageLoad.ImageTask task = LogoManager.Create();
      LogoImage.DataContext = task;
    }

    public void ResetScrollPos() {
      ContentScrollViewer.ScrollToTop();
      ContentScrollViewer.ScrollToLeftEnd();
    }

    private void OnMoreInfos(object sender, RoutedEventArgs e) {
      var tmpVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
      var tmpUserConﬁg = UserConfigInfos.Instance();
      var tmpMoreInfos = new MoreInfos(tmpUserConﬁg.Logined,
          tmpUserConﬁg.NickName,
          tmpVersion,
          tmpUserConﬁg.AuthenAccount,
          tmpUserConﬁg.Authen == Business.Enum.AuthenState.Authenticated,
          Business.Enum.UserType.Student,
          tmpUserConﬁg.HasNewNotice);
      // MoreInfosWindow.Show returns the chosen action; only MoreAction.Cache is acted on here,
      // and it opens the local cache overlay.
      var tmpAction = MoreInfosWindow.Show(tmpMoreInfos);
      if (tmpAction == MoreAction.Cache) {
        ShowLocalCacheControl();
      }
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
      // SelectionChanged is a bubbling routed event, so selections in nested selectors inside a
      // tab also reach this handler; only those raised by a TabControl are handled.
      if (!(e.Source is TabControl))
        return;
      TabControl tmpTabControl = (TabControl)sender;
      int tmpSelectedIndex = tmpTabControl.SelectedIndex;
      // Index 0 is my class, 1 the wrong-question collection and 2 learning statistics; any other
      // index only resets the scroll position. The first two call Config on every selection, after
      // the control is sure to exist.
      switch (tmpSelectedIndex) {
        case 0:
          ShowMyClassControl();
          _studentMyClassControl.Config();
          break;
        case 1:
          ShowWrongQuestionsControl();
          _wrongQuestionsControl.Config();
          break;
        case 2:
          ShowLearnStatControl();
          break;
      }
      ((App)Application.Current).DoResetScrollViewerPos();
    }

    private void ShowMyClassControl() {
      if (_studentMyClassControl == null) {
        _studentMyClassControl = new StudentMyClassControl();
        MyClassTabItem.Content = _studentMyClassControl;
      }
      this.MyClassTabItem.Focus();
    }

    /// <summary>
    /// Drops the reference and clears the tab, so the next selection of tab 0 builds a new control.
    /// </summary>
    private void HideMyClassControl() {
      if (_studentMyClassControl != null) {
        _studentMyClassControl = null;
        MyClassTabItem.Content = null;
      }
    }

    private void ShowWrongQuestionsControl() {
      if (_wrongQuestionsControl == null) {
        _wrongQuestionsControl = new WrongQuestionCollectionControl();
        WrongTitleTabItem.Content = _wrongQuestionsControl;
      }
      this.WrongTitleTabItem.Focus();
    }

    /// <summary>
    /// Disposes the control before dropping it, so the next selection of tab 1 creates a fresh one.
    /// </summary>
    private void HideWrongQuestionsControl() {
      if (_wrongQuestionsControl != null) {
        _wrongQuestionsControl.Dispose();
        _wrongQuestionsControl = null;
        WrongTitleTabItem.Content = null;
      }
    }

    private void ShowLearnStatControl() {
      if (_statControl == null) {
        _statControl = new LearnStatControl();
        StatTabItem.Content = _statControl;
      }
      StatTabItem.Focus();
    }

    private void HideLearnStatControl() {
      if (_statControl != null) {
        // Disposing LearnStatControl also disposes its embedded browser.
        _statControl.Dispose();
        _statControl = null;
        StatTabItem.Content = null;
      }
    }

    private void ShowLocalCacheControl() {
      if (_localCacheControl == null) {
        // Only one cache overlay exists at a time; it reports completion through Complete, which
        // leads to HideLocalCacheControl.
        _localCacheControl = ViewManager.Instance().Add<LocalCacheControl>();
        _localCacheControl.Complete += _localCacheControl_Complete;
        _localCacheControl.SetLoginUserType(DradarelClientType.Guest);
        // The statistics control stays collapsed while the cache overlay is up and is shown again
        // in HideLocalCacheControl.
        ShowLearnStatControl(false);
      }
    }

    private void _localCacheControl_Complete() {
      HideLocalCacheControl();
    }

    private void HideLocalCacheControl() {
      if (_localCacheControl != null) {
        // The overlay is removed from the ViewManager, unsubscribed and disposed before the
        // reference is cleared, so a later ShowLocalCacheControl builds a new one.
        ViewManager.Instance().Remove(_localCacheControl);
        _localCacheControl.Complete -= _localCacheControl_Complete;
        _localCacheControl.Dispose();
        _localCacheControl = null;
        ShowLearnStatControl(true);
      }
    }

    private void OnMsgCenterControl(object sender, RoutedEventArgs e) {
      ShowMsgCenterControl();
    }

    private void ShowMsgCenterControl() {
      if (_msgCenterControl == null) {
        _msgCenterControl = ViewManager.Instance().Add<MessageCenterControl>();
        _msgCenterControl.Finish += _msgCenterControl_Finish;
      }
    }

    /// <summary>
    /// The message center reports whether unseen messages remain; the notice indicator is updated
    /// before the overlay is removed.
    /// </summary>
    private void _msgCenterControl_Finish(bool hasNoSeeMsg) {
      SetNewNeMsg(hasNoSeeMsg);
      HideMsgCenterControl();
    }

    private void HideMsgCenterControl() {
      if (_msgCenterControl != null) {
        _msgCenterControl.Finish -= _msgCenterControl_Finish;
        ViewManager.Instance().Remove(_msgCenterControl);
        _msgCenterControl = null;
      }
    }

    private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e) {
      // Marking the request handled stops it from bubbling up to the enclosing ScrollViewer, so
      // focusing content in the grid does not scroll the page on its own.
      e.Handled = true;
    }

    private void ContentGrid_OnLoaded(object sender, RoutedEventArgs e) {
    }



    /// <summary>
    /// Removes exactly the three handlers that BindInClassStudentEvent adds, so the singleton stops
    /// calling this page after Dispose.
    /// </summary>
    private void UnbindInClassStudentEvent() {
      var tmpInstance = DradarelInClassStudent.Instance();
      tmpInstance.InClassStateChanged -= StudentTestActivityControl_InClassStateChanged;
      tmpInstance.InClassQuestionBegin -= StudentTestActivityControl_InClassQuestionBegin;
      tmpInstance.InClassQuestionEnd -= StudentTestActivityControl_InClassQuestionEnd;
    }

    private void BindInClassStudentEvent() {
      var tmpInstance = DradarelInClassStudent.Instance();
      tmpInstance.InClassStateChanged += StudentTestActivityControl_InClassStateChanged;
      tmpInstance.InClassQuestionBegin += StudentTestActivityControl_InClassQuestionBegin;
      tmpInstance.InClassQuestionEnd += StudentTestActivityControl_InClassQuestionEnd;
    }

    private void ShowStudentTestActivityControl() {
      if (_studentTestActivityControl == null) {
        _studentTestActivityControl = ViewManager.Instance().Add<StudentTestActivityControl>();
        _studentTestActivityControl.Complete += _studentTestActivityControl_Complete;
      }
      // Collapses the statistics control even when the overlay already exists, because both the
      // Opening and the Running states call this method.
      ShowLearnStatControl(false);
    }

    private void _studentTestActivityControl_Complete() {
      HideStudentTestActivityControl();
    }

    private void HideStudentTestActivityControl() {
      if (_studentTestActivityControl != null) {
        ViewManager.Instance().Remove(_studentTestActivityControl);
        _studentTestActivityControl.Complete -= _studentTestActivityControl_Complete;
        _studentTestActivityControl = null;
      }

      // The statistics control is made visible again even when no overlay was open.
      ShowLearnStatControl(true);
    }

    private int StudentTestActivityControl_InClassStateChanged(DradarelInClassStudent inclassStudent, string inclassGuid, DradarelInClassState state, int code, string errorDescription) {
      var tmpS = String.Format("StudentTestActivityControl_InClassStateChanged:student:{0},inclassGuid:{1},state：{2},code:{3},errorDescription:{4}", inclassStudent.InclassGuid(), inclassGuid, state, code, errorDescription);
      LogHelper.Write(tmpS);

      // Opening and Running both make sure the overlay is shown; None and Stopped leave it as it
      // is, and it is removed only when it raises Complete.
      switch (state) {
        case DradarelInClassState.DradarelInClassStateNone:
          break;
        case DradarelInClassState.DradarelInClassStateOpening:
          ShowStudentTestActivityControl();
          break;
        case DradarelInClassState.DradarelInClassStateRunning:
          ShowStudentTestActivityControl();
          break;
        case DradarelInClassState.DradarelInClassStateStopped:
          break;
      }

      // Forwarding comes after the switch, so the Opening or Running event that creates the
      // overlay is also delivered to it.
      if (_studentTestActivityControl != null) {
        _studentTestActivityControl.StudentTestActivityControl_InClassStateChanged(inclassStudent,
           inclassGuid,
           state,
           code,
           errorDescription);
      }

      // Each in-class handler returns 0, whatever the state and whether or not the event was
      // forwarded.
      return 0;
    }

    private int StudentTestActivityControl_InClassQuestionBegin(DradarelInClassStudent student, string questionSubactivityGuid, DradarelQuestion question, int answer) {
      var tmpS = String.Format("StudentTestActivityControl_InClassQuestionBegin:student:{0},questionSubactivityGuid:{1},question:{2}", student.InclassGuid(), questionSubactivityGuid, question.QuestionGuid());
      LogHelper.Write(tmpS);

      // Without an overlay, question events are only logged and go no further.
      if (_studentTestActivityControl != null) {
        _studentTestActivityControl.InClassQuestionBegin(student,
         questionSubactivityGuid,
         question,
         answer);
      }

      return 0;
    }

    private int StudentTestActivityControl_InClassQuestionEnd(DradarelInClassStudent student, string questionSubactivityGuid, string questionGuid, int code, string errorDescription) {
      var tmpS = String.Format("StudentTestActivityControl_InClassQuestionEnd:student:{0},questionSubactivityGuid:{1},questionGuid:{2},code:{3},errorDescription:{4}", student.InclassGuid(), questionSubactivityGuid, questionGuid, code, errorDescription);
      LogHelper.Write(tmpS);

      if (_studentTestActivityControl != null) {
        _studentTestActivityControl.InClassQuestionEnd(student,
         questionSubactivityGuid,
         questionGuid,
         code,
         errorDescription);
      }
      return 0;
    }

    private void ShowLearnStatControl(bool show) {
      // Does nothing until the statistics tab has been selected once, because _statControl is
      // still null before that.
      if (_statControl != null) {
        _statControl.Visibility = show == true ? Visibility.Visible : Visibility.Collapsed;
      }
    }


    public void SetNewNeMsg(bool hasNew) {
      // Called with the stored notice flag on first load and with the message center's result when
      // it finishes.
      HasNewImage.Visibility = hasNew ? Visibility.Visible : Visibility.Collapsed;
    }
  }
}
