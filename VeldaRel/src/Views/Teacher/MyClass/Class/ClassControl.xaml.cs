/*
 * Shows the teacher's class list and opens overlays from it for class details, course details,
 * class members and course playback. The list is filled through a view model shared by an
 * incremental viewer and a load-waiting indicator. Load results and error texts arrive over
 * messenger channels keyed by fixed strings. Each overlay is created on first show, with its
 * handlers attached then. Closing one detaches those handlers and clears its field, so the next
 * show builds a fresh instance.
 */
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Other;
using VeldaRel.Utils.Agent;
using VeldaRel.ViewModel.Class;
using VeldaRel.Views.Common.JoinClass;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Common.Play;
using VeldaRel.Views.Common.VideoImport;
using VeldaRel.Views.Container;
using VeldaRel.Views.Teacher.MyClass.Course;

namespace VeldaRel.Views.Teacher.MyClass.Class
{
    /// <summary>
    ///     Interaction logic for ClassControl.xaml
    /// </summary>
    public partial class ClassControl
    {
        /// <summary>
        /// One view model instance backs both the list viewer and the waiting indicator, so both
        /// reflect the same load state.
        /// </summary>
        private readonly ClassListInTeacherViewModel _classListInTeacherViewModel = new ClassListInTeacherViewModel();

        public ClassControl()
        {
            InitializeComponent();

            ClassListIncrementalViewer.DataContext = _classListInTeacherViewModel;
            ClassListLoadWaiting.DataContext = _classListInTeacherViewModel;

            // The viewer asks the view model for more items as it scrolls, and the indicator's
            // retry goes to TryLoad.
            ClassListIncrementalViewer.LoadActionHandle += _classListInTeacherViewModel.IncreaseCmd;
            ClassListLoadWaiting.TryLoad += _classListInTeacherViewModel.TryLoad;

            // Load results published under this key are passed to the viewer so it can settle its
            // pending load. The key must match the publisher's string exactly.
            MessengerAgent.Messenger.Register<LoadResult>("Class List In Teacher Load", result =>
                {
                    ClassListIncrementalViewer.Notify(result);
                });

            MessengerAgent.Messenger.Register<string>("Class List In Teacher Error", ToastMessage);
        }

        /// <summary>
        /// Resets the viewer before configuring the view model, so viewer state from an earlier
        /// load does not carry over into the new one.
        /// </summary>
        public void Config()
        {
            ClassListIncrementalViewer.Reset();
            _classListInTeacherViewModel.Config();
        }

        public void RefreshClass()
        {
            _classListInTeacherViewModel.Refresh();
        }

        /// <summary>
        /// A null item content returns early. Content of any other type fails the cast and throws.
        /// </summary>
        private void ClassList_OnClickItemChanged(ListBoxItem sender)
        {
            var info = (ClassItemInfos)sender.Content;

            if (info == null) return;

            ShowDetailGrid(true);

            ClassDetails.SetClassItemInfos(info);
        }

        /// <summary>
        /// Calling this again while the members overlay is open reuses the same instance and
        /// reconfigures it with the new class id.
        /// </summary>
        protected virtual void OnWatchClassMembers(int classId)
        {
            ShowClassMembersControl();
            _classMembersControl.Config(classId);
        }

        private ClassMembersControl _classMembersControl;

        /// <summary>
        /// The Complete handler is attached only when the control is created, so repeated shows
        /// never subscribe twice.
        /// </summary>
        private void ShowClassMembersControl()
        {
            if (_classMembersControl == null)
            {
                _classMembersControl = ViewManager.Instance().Add<ClassMembersControl>();
                _classMembersControl.Complete += _classMembersControl_Complete;
            }
        }

        /// <summary>
        /// Unhooks and clears the field after removing the view, so the next show creates a new
        /// control.
        /// </summary>
        private void HideClassMembersControl()
        {
            if (_classMembersControl != null)
            {
                ViewManager.Instance().Remove(_classMembersControl);
                _classMembersControl.Complete -= _classMembersControl_Complete;
                _classMembersControl = null;
            }
        }

        private void _classMembersControl_Complete()
        {
            HideClassMembersControl();
        }

        private PlayerViewer _playerViewer;

        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;

        /// <summary>
        /// Video content goes to the Baidu player, and every other content type goes to the general
        /// player viewer. Both are opened as the Teacher client.
        /// </summary>
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                ShowBaiduVideoPlayer();
                _baiduVideoPlayerViewer.OpenVideoCourse(DradarelClientType.Teacher, info);
            }
            else
            {
                ShowPlayerViewer();
                _playerViewer.OpenCourse(DradarelClientType.Teacher, info);
            }
        }

        private void ShowPlayerViewer()
        {
            if (_playerViewer == null)
            {
                _playerViewer = ViewManager.Instance().Add<PlayerViewer>();
                _playerViewer.FinishRecord += PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord += PlayerViewer_OnContinueRecord;
                _playerViewer.Goback += PlayerViewer_OnGoback;
            }
        }

        /// <summary>
        /// The finish, continue and go-back events all just close the player. Their arguments are
        /// ignored here.
        /// </summary>
        private void PlayerViewer_OnFinishRecord()
        {
            RemovePlayer();
        }

        private void PlayerViewer_OnContinueRecord(int time)
        {
            RemovePlayer();
        }

        private void PlayerViewer_OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            RemovePlayer();
        }

        /// <summary>
        /// The null check lets any of the three player events call this safely after the player is
        /// already gone.
        /// </summary>
        private void RemovePlayer()
        {
            if (_playerViewer != null)
            {
                ViewManager.Instance().Remove(_playerViewer);
                _playerViewer.FinishRecord -= PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord -= PlayerViewer_OnContinueRecord;
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }

        private void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = ViewManager.Instance().Add<BaiduVideoPlayerViewer>();
                _baiduVideoPlayerViewer.Goback += _baiduVideoPlayerViewer_Goback;
            }
        }

        /// <summary>
        /// The handler detaches itself before removing the view. Clearing the field makes the next
        /// video play create a new viewer.
        /// </summary>
        void _baiduVideoPlayerViewer_Goback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            _baiduVideoPlayerViewer.Goback -= _baiduVideoPlayerViewer_Goback;  
            ViewManager.Instance().Remove(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer = null;
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }

        private void ShowDetailGrid(bool visible)
        {
            ClassDetails.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private CourseDetailsControl _courseDetailsControl;

        /// <summary>
        /// Unlike the other overlays, this control is created directly and hosted in
        /// CourseDetailsContentControl rather than added through ViewManager. Visibility is set on
        /// every call, including when the instance is reused.
        /// </summary>
        private void ShowCourseDetailsControl()
        {
            if (_courseDetailsControl == null)
            {
                _courseDetailsControl = new CourseDetailsControl();
                _courseDetailsControl.PlayCourse += CourseDetailsControl_OnPlayCourse;
                _courseDetailsControl.Complete += _courseDetailsControl_Complete;
                CourseDetailsContentControl.Content = _courseDetailsControl;
            }
            CourseDetailsContentControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Routes play requests from course details through the same content-type switch as any
        /// other play.
        /// </summary>
        private void CourseDetailsControl_OnPlayCourse(CoursePlayInfo info)
        {
            OnPlayCourse(info);
        }

        private void _courseDetailsControl_Complete()
        {
            HideCourseDetailsControl();
        }

        /// <summary>
        /// The container is collapsed even when no details control exists.
        /// </summary>
        private void HideCourseDetailsControl()
        {
            if (_courseDetailsControl != null)
            {
                _courseDetailsControl.PlayCourse -= CourseDetailsControl_OnPlayCourse;
                _courseDetailsControl.Complete -= _courseDetailsControl_Complete;
                CourseDetailsContentControl.Content = null;
                _courseDetailsControl = null;
            }
            CourseDetailsContentControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The class list is refreshed only when the join dialog reports success.
        /// </summary>
        private void OnJoinClass(object sender, RoutedEventArgs e)
        {
            var isSuccess = JoinClassWindow.Show();
            if (isSuccess)
            {
                _classListInTeacherViewModel.Refresh();
            }
        }

        /// <summary>
        /// Shows or reuses the details control, then loads it for the class, course, class type and
        /// content type in the info.
        /// </summary>
        private void ClassDetails_OnShowCourseDetails(ShowCourseDetailInfo info)
        {
            ShowCourseDetailsControl();
            _courseDetailsControl.Config(info.ClassId, info.CourseId, info.ClassType, info.CourseContentType);
        }

        private void ClassListLoadWaiting_OnTryLoad()
        {
            _classListInTeacherViewModel.Refresh();
        }
    }
}
