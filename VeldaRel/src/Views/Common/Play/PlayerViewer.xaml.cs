/*
 * Plays a course through a native DradarelPlayer and draws its frames into a WriteableBitmap.
 * Around playback it drives the toolbars, the seek and volume sliders, fullscreen, an
 * answer-question overlay, evaluation prompts and the upload of watch records. The public
 * OpenCourse resets the view and marks an open as pending. PrepareOpen then either fetches the
 * comment status first or goes straight to the deferred OpenCourse, which opens a local course or
 * fetches play info and root URLs before opening a URL. Player callbacks may arrive off the UI
 * thread, so each one posts itself back through the dispatcher. Leaving can pass through an
 * evaluation prompt, releases the player, may upload a watch record, and ends by raising Goback.
 */
using VeldaRel.Bridger;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Converter;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;
using VeldaRel.Views.Common.Evaluation;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Common.Record;
using VeldaRel.Views.Container;
using VeldaRel.Views.Student.MyClass;

namespace VeldaRel.Views.Common.Play
{
    public partial class PlayerViewer
    {
        /// <summary>
        /// The two texts of MakeCommentButton. ShowComment, AutoShowSubmitEvaluationWindow and
        /// FinishMakeCommentWithGoback test the button's Content against CanCommentStr to decide
        /// whether an evaluation can still be submitted, so changing either value also changes
        /// those tests.
        /// </summary>
        private const string CanCommentStr = "观看完成";
        private const string CommentedStr = "查看评价";

        /// <summary>
        /// Auto-hide timer (4000 ms): when it ticks and CanHideToolbar allows it, both toolbars are
        /// hidden. Play, volume and toolbar actions restart it.
        /// </summary>
        private readonly DelayTimer _delayTimer;
        /// <summary>
        /// Debounce for seeks (500 ms): slider changes only store _seekTime, and the actual Seek
        /// call is made when this timer ticks.
        /// </summary>
        private readonly DelayTimer _seekDelayTimer;
        /// <summary>
        /// Runs 300 ms after a seek is issued and only then clears _seeking, so timer updates from
        /// the old position do not yank the slider back.
        /// </summary>
        private readonly DelayTimer _seekCancelTimer;
        private DradarelClientType _userType = DradarelClientType.Guest;
        private DradarelPlayer _dradarelPlayer;
        /// <summary>
        /// While true, UpdatePlayTime leaves the slider and time text alone. It is set by slider
        /// changes and drag start, and cleared by _seekCancelTimer or ResetPlayerView.
        /// </summary>
        private bool _seeking;
        /// <summary>
        /// Media length in whole seconds (player Duration in ms divided by 1000). It is 0 while
        /// nothing is open and is used to turn slider fractions into times.
        /// </summary>
        private int _duration;
        /// <summary>
        /// Mirrors the player's paused state. It is set from StateChanged, AutoStop and
        /// ResetPlayerView, and while true the toolbars are not auto-hidden.
        /// </summary>
        private bool _paused;
        /// <summary>
        /// Whether the player was already paused before PausePlay or FinishPreview paused it for a
        /// dialog. Closing the dialog resumes playback only when this is false.
        /// </summary>
        private bool _lastPaused;
        /// <summary>
        /// Pending seek target in milliseconds, consumed by _seekDelayTimer_TimerTick.
        /// </summary>
        private int _seekTime;
        /// <summary>
        /// True while PlayerViewer_Closed is attached to the main window's Closed event, so
        /// Unloaded detaches it at most once.
        /// </summary>
        private bool _addClosedWin;
        private CoreAudio _coreAudio;
        /// <summary>
        /// Set for each OpenCourse call and cleared on the first automatic evaluation popup, so the
        /// popup appears at most once per opened course.
        /// </summary>
        private bool _autoPopEvaluation;
        /// <summary>
        /// Replaced by each public OpenCourse call. ResetPlayerView first resets fields on whatever
        /// instance is currently held.
        /// </summary>
        private CoursePlayInfo _playInfo = new CoursePlayInfo();
        private WriteableBitmap _whiteboardBitmap;
        private AnswerOrWatchQuestionControl _answerQuestionControl;
        /// <summary>
        /// Invoked with course id and answer count after the answer overlay reports a submission.
        /// </summary>
        public Action<int, int> UpdateQuestion;
        
        /// <summary>
        /// Needs Application.Current.MainWindow to exist, because the Closed subscription made here
        /// is what releases the native player when the main window closes without this control
        /// being unloaded.
        /// </summary>
        public PlayerViewer()
        {
           InitializeComponent();

            _delayTimer = new DelayTimer(4000);
            _delayTimer.TimerTick += _delayTimer_TimerTick;

            _seekDelayTimer = new DelayTimer(500);
            _seekDelayTimer.TimerTick += _seekDelayTimer_TimerTick;

            _seekCancelTimer = new DelayTimer(300);
            _seekCancelTimer.TimerTick += _seekCancelTimer_TimerTick;

            _addClosedWin = true;
            Application.Current.MainWindow.Closed += PlayerViewer_Closed;
        }

        /// <summary>
        /// Main-window Closed handler. It only releases the player; UninitializeDradarelPlayer
        /// returns early if Unloaded already did this.
        /// </summary>
        private void PlayerViewer_Closed(object sender, EventArgs e)
        {
            UninitializeDradarelPlayer();
        }

        /// <summary>
        /// Keeps ContentGrid at the player's 1280x720 aspect within the new size. The ratio passed
        /// is height over width (0.5625), and the fitted size comes from
        /// WindowParameters.GetSameRatioSize.
        /// </summary>
        private void PlayerViewer_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var size = e.NewSize;
            var reSize = WindowParameters.GetSameRatioSize(720.0 / 1280.0, size.Width, size.Height);
            ContentGrid.Width = reSize.Width;
            ContentGrid.Height = reSize.Height;
        }

        /// <summary>
        /// Detaches the main-window handler the first time and releases the player. Both this and
        /// PlayerViewer_Closed may run, which is harmless because the release returns early once
        /// _dradarelPlayer is null.
        /// </summary>
        private void PlayerViewer_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_addClosedWin)
            {
                _addClosedWin = false;
                Application.Current.MainWindow.Closed -= PlayerViewer_Closed;
            }

            UninitializeDradarelPlayer();
        }

        /// <summary>
        /// Takes seconds, not milliseconds; callers divide player times by 1000 first.
        /// </summary>
        private void SetPlayTimeText(int time)
        {
            var playTimeStr = TimeConverter.SecondToHourString(time);
            PlayTimeTextBlock.Text = playTimeStr;
        }

        private void SetDurationText(int time)
        {
            var durationStr = TimeConverter.SecondToHourString(time);
            DurationTextBlock.Text = durationStr;
        }

        #region clear

        /// <summary>
        /// Lets an in-class state change close the answer overlay and leave the player. It is meant
        /// to be called by the owner when the viewer is used during a class.
        /// </summary>
        public void SetInClassBindingEvent()
        {
            DradarelInClassStudent.Instance().InClassStateChanged += BaiduVideoPlayerViewer_InClassStateChanged;
        }

        /// <summary>
        /// Detaches itself first, so one subscription reacts to one state change only. After
        /// closing any answer overlay it leaves through OnGoback, which also releases the player.
        /// The 0 return is the callback's result value.
        /// </summary>
        private int BaiduVideoPlayerViewer_InClassStateChanged(DradarelInClassStudent inclassStudent, string inclassGuid, DradarelInClassState state, int code, string errorDescription)
        {
            DradarelInClassStudent.Instance().InClassStateChanged -= BaiduVideoPlayerViewer_InClassStateChanged;
            HideAnswerQuestionControl();
            OnGoback(_playInfo.CourseId, _isWacthLog, _isMarkComment);
            return 0;
        }

        #endregion

        #region wall-e

        /// <summary>
        /// Rgb24 uses 3 bytes per pixel, which is why _dradarelPlayer_InvalidateRect sizes its
        /// buffer as width*height*3. The bitmap becomes the source of WhiteboardImage.
        /// </summary>
        private void CreateWriteableBitmap(int width, int height)
        {
            _whiteboardBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Rgb24, BitmapPalettes.Halftone256);
            WhiteboardImage.Source = _whiteboardBitmap;
        }

        /// <summary>
        /// Frame callback from the native player. The whole frame is copied into a managed array
        /// synchronously, before returning, so the queued UI work touches only that copy. Only the
        /// dirty rectangle is then written on the UI thread. For a 1280x720 frame each call copies
        /// 2,764,800 bytes whatever the rectangle size.
        /// </summary>
        private int _dradarelPlayer_InvalidateRect(ref DradarelImage image, ref DradarelRect rect)
        {
            try
            {
                if (Application.Current == null)
                {
                    return 0;
                }

                // Captured as a value so the queued delegate keeps this call's rectangle even
                // after the ref parameters go away.
                Int32Rect rc = new Int32Rect(rect.X, rect.Y, rect.W, rect.H);
                int pitch = image.pitch;
                // Size of the full frame, not of the rectangle, because the copied buffer holds
                // the whole image.
                int size = image.width*image.height*3;

                byte[] bytes = new byte[size];
                Marshal.Copy(image.data, bytes, 0, bytes.Length);
                // BeginInvoke lets the callback return at once; WritePixels must run on the UI
                // thread that owns the bitmap.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                           new Action(() =>
                                                               {
                                                                   // Pinning keeps the array's address fixed while
                                                                   // WritePixels reads through the raw pointer. The
                                                                   // handle is freed right after.
                                                                   var gcHandle =
                                                                       GCHandle.Alloc(bytes, 
                                                                       GCHandleType.Pinned);
                                                                   var intPtr = gcHandle.AddrOfPinnedObject();
                                                                   // With the full-frame buffer and the native pitch as
                                                                   // stride, rc selects the source region and rc.X/rc.Y
                                                                   // place it at the same spot in the bitmap. This is
                                                                   // skipped when no bitmap exists.
                                                                   _whiteboardBitmap?.WritePixels(rc, intPtr, size, pitch, rc.X, rc.Y);

                                                                   if (gcHandle.IsAllocated)
                                                                       gcHandle.Free();
                                                               }));
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }

            return 0;
        }

        #endregion

        /// <summary>
        /// End-of-media callback. Off the UI thread it posts itself to the dispatcher and returns;
        /// on the UI thread it runs the body. Outside preview it rewinds to 0 and closes the
        /// slider. In all cases it shows the play button and may pop the evaluation window once.
        /// </summary>
        private int _dradarelPlayer_AutoStop()
        {
            try
            {
                if (Application.Current == null)
                    return 0;

                if (Application.Current.Dispatcher.CheckAccess())
                {
                    if (!_playInfo.IsPreview)
                    {
                        SeekTime(0);
                        SetPlayTimeText(0);
                        PlayerSlider.Close();
                    }

                    _paused = true;
                    UpdatePlayPauseButton(true);
                    AutoShowSubmitEvaluationWindow();
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new AutoStopEventHandle(_dradarelPlayer_AutoStop));
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
            return 0;
        }

        /// <summary>
        /// Periodic player callback. Flag 0 refreshes the playback position and flag 1 the buffered
        /// amount; any other flag does nothing. It is re-posted to the UI thread the same way as
        /// the other callbacks.
        /// </summary>
        private int _dradarelPlayer_PlayerTimer(int flag)
        {
            try
            {
                if (Application.Current == null)
                    return 0;

                if (Application.Current.Dispatcher.CheckAccess())
                {
                    if (flag == 0)
                    {
                        UpdatePlayTime();
                    }
                    else if (flag == 1)
                    {
                        UpdateBufferingTime();
                    }
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new PlayerTimerEventHanlde(_dradarelPlayer_PlayerTimer), flag);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
            return 0;
        }

        /// <summary>
        /// Converts MediaTime from ms to seconds and sets the slider to the played fraction, e.g.
        /// 90 s of a 360 s course gives 0.25. It is skipped while a seek is pending, so the slider
        /// keeps the user's choice.
        /// </summary>
        private void UpdatePlayTime()
        {
            if (_seeking)
                return;

            var time = _dradarelPlayer.MediaTime()/1000;
            SetPlayTimeText(time);

            PlayerSlider.Value = _duration > 0 ? time/(double) _duration : 0d;
        }

        /// <summary>
        /// Sets the slider's cached range to the buffered fraction. While the player is buffering
        /// it also shows the percentage: BufferingPercent is scaled by 100 and truncated, so 0.427
        /// shows 42, and 100 or more shows the generic buffering hint instead.
        /// </summary>
        private void UpdateBufferingTime()
        {
            if (_dradarelPlayer == null)
                return;

            int time = _dradarelPlayer.BufferTime()/1000;

            if (_dradarelPlayer.State() == DradarelPlayerState.DradarelPlayerBuffering)
            {
                int percent = (int) (_dradarelPlayer.BufferingPercent() * 100f);
                string str = percent >= 100 ? SiteConst.BufferingHint : "已缓存" + percent + "%";
                SetWaitingText(str);
            }

            PlayerSlider.CacheValue = time/(double) _duration;
        }

        /// <summary>
        /// Maps file-state callbacks to PlayerFileClosed, PlayerFileOpenFailed or PlayerFileOpened
        /// on the UI thread. The Opening state is ignored.
        /// </summary>
        private int _dradarelPlayer_FileStateChanged(DradarelPlayerFileState fileState, string description)
        {
            try
            {
                if (Application.Current == null)
                    return 0;

                if (Application.Current.Dispatcher.CheckAccess())
                {
                    switch (fileState)
                    {
                        case DradarelPlayerFileState.DradarelPlayerFileClosed:
                            PlayerFileClosed();
                            break;

                        case DradarelPlayerFileState.DradarelPlayerFileOpenFailed:
                            PlayerFileOpenFailed(description);
                            break;

                        case DradarelPlayerFileState.DradarelPlayerFileOpened:
                            PlayerFileOpened();
                            break;

                        case DradarelPlayerFileState.DradarelPlayerFileOpening:
                            break;
                    }
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new FileStateChangedEventHandle(
                                                                   _dradarelPlayer_FileStateChanged),
                                                               fileState, description);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
            return 0;
        }

        /// <summary>
        /// Resets the time display and duration when the player reports the file closed. _opened is
        /// not touched here.
        /// </summary>
        private void PlayerFileClosed()
        {
            UpdatePlayPauseButton(true);
            SetPlayTimeText(0);
            SetDurationText(0);
            _duration = 0;
        }

        /// <summary>
        /// Clears _opened so the next ContinuePlay goes through TryOpen again. It re-enables the
        /// controls that ResetPlayerView disabled and shows the failure with the player's
        /// description.
        /// </summary>
        private void PlayerFileOpenFailed(string description)
        {
            _opened = false;
            EnabelPlayerViewer(true);
            UpdatePlayPauseButton(true);
            SetPlayTimeText(0);
            SetDurationText(0);
            _duration = 0;
            ToastMessage("打开课件失败." + description);
            ShowWaitingGrid(false);
        }

        /// <summary>
        /// Marks the file opened, re-enables the controls, reads the duration in seconds and starts
        /// playback from 0. For zero-length content it offers the evaluation at once.
        /// </summary>
        private void PlayerFileOpened()
        {
            _opened = true;
            EnabelPlayerViewer(true);
            UpdatePlayPauseButton(true);
            SetPlayTimeText(0);
            _duration = _dradarelPlayer.Duration()/1000;
            LogHelper.Write("DradarelPlayerFileState.DradarelPlayerFileOpened:"+_duration);
            SetDurationText(_duration);
            PlayerSlider.Value = 0;
            _dradarelPlayer.Play(0);

            if (_dradarelPlayer.Duration() == 0)
            {
                AutoShowSubmitEvaluationWindow();
            }
        }

        /// <summary>
        /// Playing prevents system sleep and restarts the toolbar auto-hide. Paused and Buffering
        /// allow sleep again. Buffering keeps _paused false and shows the waiting grid with the
        /// buffering hint; Paused shows the toolbars. Other states are ignored.
        /// </summary>
        private int _dradarelPlayer_StateChanged(DradarelPlayerState state)
        {
            try
            {
                if (Application.Current == null)
                    return 0;

                if (Application.Current.Dispatcher.CheckAccess())
                {
                    switch (state)
                    {
                        case DradarelPlayerState.DradarelPlayerPaused:
                            SystemSleepManagement.PreventSleep(false);
                            _paused = true;
                            ShowToolbar(true);
                            UpdatePlayPauseButton(true);
                            ShowWaitingGrid(false);
                            break;

                        case DradarelPlayerState.DradarelPlayerPlaying:
                            SystemSleepManagement.PreventSleep(true);
                            _paused = false;
                            _delayTimer.Start();
                            UpdatePlayPauseButton(false);
                            ShowWaitingGrid(false);
                            break;

                        case DradarelPlayerState.DradarelPlayerBuffering:
                            SystemSleepManagement.PreventSleep(false);
                            _paused = false;
                            UpdatePlayPauseButton(false);
                            SetWaitingText(SiteConst.BufferingHint);
                            ShowWaitingGrid(true);
                            break;
                    }
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new StateChangedEventHanlde(_dradarelPlayer_StateChanged), state);
                }
            }
            catch (Exception ex)
            {

                LogHelper.WriteException(ex);
            }

            return 0;
        }

        /// <summary>
        /// Time is in milliseconds. Nothing happens when no player exists.
        /// </summary>
        private void SeekTime(int time)
        {
            _dradarelPlayer?.Seek(time);
        }

        /// <summary>
        /// Raised when the left button is pressed in preview mode.
        /// </summary>
        public event Action FinishRecord;
        protected virtual void OnFinishRecord()
        {
            FinishRecord?.Invoke();
        }

        /// <summary>
        /// Carries -1 when recording continues without a position, or the media time in ms when the
        /// user chose Cover in the continue-record window.
        /// </summary>
        public event Action<int> ContinueRecord;
        protected virtual void OnContinueRecord(int time)
        {
            ContinueRecord?.Invoke(time);
        }

        public event GobackEventHandle Goback;
        /// <summary>
        /// The player is released before handlers run, so the view is already stopped when Goback
        /// subscribers act on it.
        /// </summary>
        protected virtual void OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            UninitializeDradarelPlayer();
            Goback?.Invoke(courseId, isWatchLog, isMarkComment);
        }

        /// <summary>
        /// The third argument passed to Config is true only while the course has not been answered
        /// yet.
        /// </summary>
        private void OnAnswer()
        {
            IntoAnswerQuestionControl();
            _answerQuestionControl.Config(_playInfo.ClassId, _playInfo.CourseId, !_playInfo.Answered);
        }

        /// <summary>
        /// Disables this whole control while the overlay is shown; AnswerQuestionControl_OnGoBack
        /// enables it again.
        /// </summary>
        private void IntoAnswerQuestionControl()
        {
            ShowAnswerQuestionControl();
            IsEnabled = false;
        }

        /// <summary>
        /// Creates the overlay lazily through ViewManager and wires its events once. A second call
        /// while it exists does nothing, which avoids double subscriptions.
        /// </summary>
        private void ShowAnswerQuestionControl()
        {
            if (_answerQuestionControl == null)
            {
                _answerQuestionControl = ViewManager.Instance().Add<AnswerOrWatchQuestionControl>();
                _answerQuestionControl.Complete += AnswerQuestionControl_OnGoBack;
                _answerQuestionControl.SubmitQuestionEnd += AnswerQuestionControl_OnSubmitQuestionEnd;
                _answerQuestionControl.SetInClassBindingEvent();
            }
        }

        /// <summary>
        /// Removes the overlay and unhooks both events. Setting the field to null makes the next
        /// ShowAnswerQuestionControl build a fresh one.
        /// </summary>
        private void HideAnswerQuestionControl()
        {
            if (_answerQuestionControl != null)
            {
                ViewManager.Instance().Remove(_answerQuestionControl);
                _answerQuestionControl.Complete -= AnswerQuestionControl_OnGoBack;
                _answerQuestionControl.SubmitQuestionEnd -= AnswerQuestionControl_OnSubmitQuestionEnd;
                _answerQuestionControl = null;
            }
        }

        /// <summary>
        /// Closes the overlay and re-enables input. Playback resumes only if the player was playing
        /// when ShowQuestion paused it.
        /// </summary>
        private void AnswerQuestionControl_OnGoBack()
        {
            HideAnswerQuestionControl();
            IsEnabled = true;

            if (!_lastPaused)
            {
                ContinuePlay();
            }
        }

        /// <summary>
        /// Forwards the new count to UpdateQuestion listeners. A count above 0 marks the course
        /// answered and switches the right button to its view text.
        /// </summary>
        private void AnswerQuestionControl_OnSubmitQuestionEnd(int courseId, int answerCount)
        {
            OnUpdateQuestion(courseId, answerCount);

            _playInfo.Answered = answerCount > 0;
            RightButton.Content = _playInfo.Answered ? "查看" : "答题";
        }

        protected virtual void OnUpdateQuestion(int courseid, int answercount)
        {
            UpdateQuestion?.Invoke(courseid, answercount);
        }

        /// <summary>
        /// In preview mode it only raises FinishRecord. Otherwise it pauses, and a declined
        /// evaluation prompt cancels leaving with the player still open. It then releases the
        /// player. If UploadWatchRecord posted a record, Goback is raised later by
        /// AddCourseWatchRecord_NotifyResult; otherwise it is raised here.
        /// </summary>
        private void OnClickLeftButton(object sender, RoutedEventArgs e)
        {
            ExitFullscreen();
            if (_playInfo.IsPreview)
            {
                OnFinishRecord();
            }
            else
            {
                PausePlay();

                if (!FinishMakeCommentWithGoback())
                {
                    return;
                }
                UninitializeDradarelPlayer();
                if (UploadWatchRecord())
                {
                    return;
                }

                OnGoback(_playInfo.CourseId, _isWacthLog, _isMarkComment);
            }
        }

        /// <summary>
        /// Only students and teachers watching Cloud or Resource courses upload records. It returns
        /// true only when a non-blank record JSON was posted, meaning the caller must wait for the
        /// result. An exception is logged and gives false, so the caller goes back at once.
        /// </summary>
        private bool UploadWatchRecord()
        {
            try
            {
                if ((_userType == DradarelClientType.Student || _userType==DradarelClientType.Teacher) &&
                    (_playInfo.PlayType == PlayType.Cloud || _playInfo.PlayType == PlayType.Resource))
                {
                    var manager = DradarelPlayRecordManager.Instance();
                    var model = manager.CurrentUserPlayRecord();
                    var json = model?.RecordJson();

                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        PostAddWatchRecordCommand(json);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
            return false;
        }

        /// <summary>
        /// In preview it offers to finish the preview; otherwise it opens questions only when the
        /// course shows them.
        /// </summary>
        private void OnClickRightButton(object sender, RoutedEventArgs e)
        {
            if (_playInfo.IsPreview)
            {
                FinishPreview();
            }
            else if (_playInfo.ShowQuestions)
            {
                ShowQuestion();
            }
        }

        /// <summary>
        /// Pauses and remembers the prior state for the Cancel choice. Duration is divided as
        /// integers, so content under 1000 ms (e.g. 800 ms gives 0) passes the &lt; 0.5 test and
        /// recording continues with -1 at once. Longer content opens the continue-record dialog
        /// with position and duration in seconds, and window_Notify acts on the choice.
        /// </summary>
        private void FinishPreview()
        {
            _lastPaused = _dradarelPlayer.State() == DradarelPlayerState.DradarelPlayerPaused;
            _dradarelPlayer.Pause();

            var duration = _dradarelPlayer.Duration() / 1000;
            if (duration < 0.5)
            {
                ExitFullscreen();
                UninitializeDradarelPlayer();
                OnContinueRecord(-1);
            }
            else
            {
                var window = ContinueRecordWindow();
                window.SetTime(_dradarelPlayer.MediaTime() / 1000, _dradarelPlayer.Duration() / 1000);
                window.ShowDialog();
            }
        }

        /// <summary>
        /// With no questions it only shows a toast and playback keeps running.
        /// </summary>
        private void ShowQuestion()
        {
            if (_playInfo.QuestionCount > 0)
            {
                PausePlay();
                OnAnswer();
            }
            else
            {
                ToastMessage("当前课件没有测验题.");
            }
        }

        /// <summary>
        /// Pauses first so playback does not run behind the evaluation dialog.
        /// </summary>
        private void OnMakeComment(object sender, RoutedEventArgs e)
        {
            PausePlay();
            ShowComment();
        }

        /// <summary>
        /// Records _lastPaused before pausing, so dialogs opened afterwards know whether to resume.
        /// It does nothing without a player.
        /// </summary>
        private void PausePlay()
        {
            if (_dradarelPlayer != null)
            {
                _lastPaused = _dradarelPlayer.State() == DradarelPlayerState.DradarelPlayerPaused;
                _dradarelPlayer.Pause();
            }
        }

        /// <summary>
        /// Set once an evaluation is submitted with a positive score. It is passed to every Goback
        /// raise.
        /// </summary>
        private bool _isMarkComment;
        /// <summary>
        /// Comment status filled by GetCourseCommentInfo_NotifyResult. IsOpen is cast to
        /// CommentMode for the evaluation window, and 0 keeps MakeCommentButton hidden.
        /// </summary>
        private CourseCommentStatusModel _infoModel;
        /// <summary>
        /// The button text picks the mode: CanCommentStr opens the submit window, any other text
        /// opens the read-only view. A positive score counts as submitted and flips the button to
        /// CommentedStr.
        /// </summary>
        private void ShowComment()
        {
            if ((string)MakeCommentButton.Content == CanCommentStr)
            {
                var score = SubmitEvaluationWindow.Show(Application.Current.MainWindow, (CommentMode)_infoModel.IsOpen,
                    _playInfo.CourseId, _playInfo.ClassId);

                if (score > 0)
                {
                    _isMarkComment = true;
                    ChangedCommentButtonContent(true);
                }
            }
            else
            {
                WatchEvaluationWindow.Show(Application.Current.MainWindow, _playInfo.CourseId);
            }
        }

        /// <summary>
        /// Runs at media end or for zero-length content. It pops the submit window only once per
        /// opened course, only when the comment button is visible, and only while it still offers a
        /// comment.
        /// </summary>
        private void AutoShowSubmitEvaluationWindow()
        {
            if (_autoPopEvaluation && MakeCommentButton.Visibility == Visibility.Visible &&
                (string)MakeCommentButton.Content == CanCommentStr)
            {
                _autoPopEvaluation = false;//只弹一次评价窗口
                var score = SubmitEvaluationWindow.Show(Application.Current.MainWindow, (CommentMode)_infoModel.IsOpen,
                    _playInfo.CourseId, _playInfo.ClassId);

                if (score > 0)
                {
                    _isMarkComment = true;
                    ChangedCommentButtonContent(true);
                }
            }
        }

        private void ChangedCommentButtonContent(bool isComment)
        {
            MakeCommentButton.Content = isComment ? CommentedStr : CanCommentStr;
        }

        #region MyRegion

        /// <summary>
        /// Builds the native player only if none exists, so repeated opens reuse it. The 1280x720
        /// size matches the bitmap created here and the 16:9 layout. Every callback is hooked
        /// before any file is opened. A failure is shown as a toast and logged instead of being
        /// thrown.
        /// </summary>
        private void InitDradarelPlayer()
        {
            try
            {
                if (_dradarelPlayer != null)
                {
                    return;
                }

                _dradarelPlayer = new DradarelPlayer();
                _dradarelPlayer.Init(new DradarelSize { w = 1280, h = 720 });
                _dradarelPlayer.SetCacheManager(App.TempDradarelCourseManager(), App.CacheDradarelCourseManager());
                _dradarelPlayer.StateChanged += _dradarelPlayer_StateChanged;
                _dradarelPlayer.FileStateChanged += _dradarelPlayer_FileStateChanged;
                _dradarelPlayer.PlayerTimer += _dradarelPlayer_PlayerTimer;
                _dradarelPlayer.AutoStop += _dradarelPlayer_AutoStop;
                _dradarelPlayer.InvalidateRect += _dradarelPlayer_InvalidateRect;
                CreateWriteableBitmap(1280, 720);
                SetTimer(true);
            }
            catch (Exception ex)
            {
                ToastMessage("初始化播放内核出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Releases CoreAudio even when no player exists. It unhooks the player's callbacks before
        /// Close and Dispose, so later native notifications no longer reach this control. It also
        /// clears the image source, stops the timers and lets the system sleep again. Because the
        /// field is set to null, a second call returns early.
        /// </summary>
        private void UninitializeDradarelPlayer()
        {
            if (_coreAudio != null)
            {
                _coreAudio.VolumeChanged -= _coreAudio_VolumeChanged;
                _coreAudio = null;
            }

            if (_dradarelPlayer == null)
                return;

            _dradarelPlayer.StateChanged -= _dradarelPlayer_StateChanged;
            _dradarelPlayer.FileStateChanged -= _dradarelPlayer_FileStateChanged;
            _dradarelPlayer.PlayerTimer -= _dradarelPlayer_PlayerTimer;
            _dradarelPlayer.AutoStop -= _dradarelPlayer_AutoStop;
            _dradarelPlayer.InvalidateRect -= _dradarelPlayer_InvalidateRect;

            _dradarelPlayer.Close();
            _dradarelPlayer.Dispose();
            _dradarelPlayer = null;

            WhiteboardImage.Source = null;

            SetTimer(false);

            SystemSleepManagement.PreventSleep(false);
        }

        #endregion

        #region MyRegion

        /// <summary>
        /// Only the auto-hide timer is started by this; both seek timers are always stopped,
        /// dropping any pending seek.
        /// </summary>
        private void SetTimer(bool start)
        {
            if (start)
            {
                _delayTimer?.Start();
            }
            else
            {
                _delayTimer?.Stop();
            }

            _seekCancelTimer?.Stop();
            _seekDelayTimer?.Stop();
        }

        /// <summary>
        /// Hides the toolbars only while playing and no slider is being dragged. The return value
        /// reports whether they were hidden.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            if (CanHideToolbar())
            {
                ShowToolbar(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The toolbars stay visible while paused or while either the seek or volume thumb is held.
        /// </summary>
        private bool CanHideToolbar()
        {
            return !_paused && !_draging && !_dragingVolume;
        }

        /// <summary>
        /// Issues the debounced seek, then starts the 300 ms timer that ends the _seeking window.
        /// </summary>
        private bool _seekDelayTimer_TimerTick()
        {
            SeekTime(_seekTime);
            _seekCancelTimer.Start();
            return true;
        }

        private bool _seekCancelTimer_TimerTick()
        {
            _seeking = false;
            return true;
        }

        #endregion

        #region 播放

        /// <summary>
        /// Opens the file lazily through TryOpen, then plays; Play(-1) resumes from the current
        /// position. In preview, a position within 500 ms of the end restarts from 0, e.g. duration
        /// 60000 and media time 59700 leave 300, so playback restarts.
        /// </summary>
        public void ContinuePlay()
        {
            if (!TryOpen())
            {
                ToastMessage("打开课件失败");
            }

            if (!_playInfo.IsPreview)
            {
                _dradarelPlayer.Play(-1);
            }
            else
            {
                if (_dradarelPlayer.Duration() - _dradarelPlayer.MediaTime() < 500)
                {
                    SetPlayTimeText(0);
                    PlayerSlider.Value = 0;
                    _dradarelPlayer.Play(0);
                }
                else
                {
                    _dradarelPlayer.Play(-1);//续播
                }
            }
        }

        private bool _opened;
        /// <summary>
        /// Returns at once after a successful open. Local courses reopen the DradarelCourse; others
        /// reuse the URL and cache info that OpenUrl stored in _playInfo. A return code of 0 counts
        /// as success.
        /// </summary>
        private bool TryOpen()
        {
            if (_opened)
                return true;

            if (_isLocalCourse)
            {
                return _dradarelPlayer.OpenCourse(_playInfo.Course) == 0;
            }

            var info = new DradarelCacheCourseInfo()
            {
                content_version = _playInfo.ContentVersion,
                name = _playInfo.Name,
                guid = _playInfo.Guid,
                course_id = _playInfo.CourseId,
                class_id = _playInfo.ClassId
            };

            return _dradarelPlayer.OpenUrl(_playInfo.Url, info) == 0;
        }

        /// <summary>
        /// Public hooks for the owner to start or stop the toolbar auto-hide.
        /// </summary>
        public void StartAutoHideTimer()
        {
            _delayTimer.Start();
        }

        public void StopAutoHideTimer()
        {
            _delayTimer.Stop();
        }

        private void OnPlay(object sender, RoutedEventArgs e)
        {
            ContinuePlay();
        }

        private void OnPause(object sender, RoutedEventArgs e)
        {
            _dradarelPlayer.Pause();
        }

        #endregion

        /// <summary>
        /// Shows exactly one of the two buttons: Play when paused, Pause while playing or
        /// buffering.
        /// </summary>
        private void UpdatePlayPauseButton(bool pause)
        {
            if (pause)
            {
                PlayButton.Visibility = Visibility.Visible;
                PauseButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                PlayButton.Visibility = Visibility.Collapsed;
                PauseButton.Visibility = Visibility.Visible;
            }
        }

        #region 进度更新

        /// <summary>
        /// Value is a 0..1 fraction: 0.5 of a 240 s course shows 120 s. While the thumb is being
        /// dragged only the time text follows. Otherwise the target is stored and the seek is left
        /// to _seekDelayTimer. With no duration the text is reset to 0.
        /// </summary>
        private void PlayerSlider_OnValueChange(double value)
        {
            SetPlayTimeText((int) (value*_duration));

            if (_draging)
            {
               
            }
            else
            {
                if (_duration > 0)
                {
                    // Truncated to whole seconds before scaling, so 0.374 of 100 s gives 37 then
                    // 37000 ms.
                    _seekTime = (int) (value*_duration)*1000;
                    _seeking = true;
                }
                else
                {
                    SetPlayTimeText(0);
                }

                _seekDelayTimer.Start();
            }
        }

        #endregion

        #region 拖动

        private bool _draging;

        /// <summary>
        /// Stops position updates from moving the thumb while the user holds it.
        /// </summary>
        private void PlayerSlider_OnDragThumbStarted()
        {
            _seeking = true;
            _draging = true;
        }

        /// <summary>
        /// Computes the target the same whole-second way as PlayerSlider_OnValueChange and leaves
        /// the seek to the debounce timer. _seeking stays true until _seekCancelTimer clears it.
        /// </summary>
        private void PlayerSlider_OnDragThumbCompleted()
        {
            int seekTime = (int) (PlayerSlider.Value*_duration)*1000;
            _seekTime = seekTime;
            _seekDelayTimer.Start();
            _draging = false;
        }

        #endregion

        /// <summary>
        /// Hiding the toolbars also closes the volume popup, so it never floats alone.
        /// </summary>
        private void ShowToolbar(bool visible)
        {
            UpperToolbar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            DownerToolbar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

            if (!visible)
            {
                PlayerVolume.Visibility=Visibility.Collapsed;
            }
        }

        #region 声音

        /// <summary>
        /// Passes the slider value to the system volume when CoreAudio is set up. It restarts
        /// auto-hide so the toolbars stay while the volume is being adjusted.
        /// </summary>
        private void PlayerVolume_OnValueChange(double value)
        {
            if (_coreAudio != null)
            {
                _coreAudio.SetVolume((float) value);
            }

            _delayTimer.Start();
        }

        /// <summary>
        /// True while the volume thumb is held; it keeps the toolbars from auto-hiding.
        /// </summary>
        private bool _dragingVolume;
        /// <summary>
        /// An open requested by the public OpenCourse that has not run yet. The deferred OpenCourse
        /// consumes it, and hiding the control cancels it.
        /// </summary>
        private bool _needOpen;

        private void PlayerVolume_OnDragThumbStarted()
        {
            _dragingVolume = true;
        }

        private void PlayerVolume_OnDragThumbCompleted()
        {
            _dragingVolume = false;
        }

        #endregion

        /// <summary>
        /// Becoming visible with a pending request starts the open. Any other visibility change,
        /// including hiding, drops the pending request.
        /// </summary>
        private void PlayerViewer_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && _needOpen)
            {
                PrepareOpen();
            }
            else
            {
                _needOpen = false;
            }
        }

        /// <summary>
        /// When the course needs a comment, the comment status is fetched first and its handler
        /// opens the course. Otherwise the course opens straight away.
        /// </summary>
        private void PrepareOpen()
        {
            if (_playInfo.NeedComment)
            {
                PostNewGetCourseCommentInfoCommand(_playInfo.CourseId, _playInfo.ClassId);
            }
            else
            {
                OpenCourse();
            }
        }

        #region open

        /// <summary>
        /// Deferred at Background priority. _needOpen is checked again inside, because hiding the
        /// control in the meantime clears it. Doc, Local, Preview and Cache open the held
        /// DradarelCourse, Resource fetches play info by course id, and every other type fetches it
        /// by guid. The flag is cleared afterwards so one request opens once.
        /// </summary>
        private void OpenCourse()
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    if (_needOpen)
                    {
                        if (_playInfo.PlayType == PlayType.Doc ||
                            _playInfo.PlayType == PlayType.Local ||
                            _playInfo.PlayType == PlayType.Preview ||
                            _playInfo.PlayType == PlayType.Cache)
                        {
                            OpenLocalCourse(_playInfo.Course);
                        }
                        else if (_playInfo.PlayType == PlayType.Resource)
                        {
                            OpenUrlCourse(_playInfo.CourseId);
                        }
                        else
                        {
                            OpenUrlCourseByGuid(_playInfo.Guid);
                        }
                    }

                    _needOpen = false;
                }));
        }

        /// <summary>
        /// Resets the view, stores the info and sets up buttons, with the comment button hidden
        /// until its status is known. Video content is refused and Goback is raised at once.
        /// Otherwise the open is marked pending and starts now only when Visibility is Visible;
        /// else PlayerViewer_OnIsVisibleChanged starts it. True means the request was accepted, not
        /// that the file opened.
        /// </summary>
        public bool OpenCourse(DradarelClientType userType, CoursePlayInfo info)
        {
            ResetPlayerView();

            _playInfo = info;
            CourseNameTextBlock.Text = info.Name;
            _userType = userType;
            UpdateLayout(info);
            MakeCommentButton.Visibility = Visibility.Collapsed;
            _autoPopEvaluation = true;

            if (info.ContentType == DradarelCourseContentType.Video)
            {
                MessageBox.Show(Application.Current.MainWindow, "课件内容类型不能为视频");
                OnGoback(_playInfo.CourseId, _isWacthLog, _isMarkComment);
                return false;
            }

            _needOpen = true;
            if (Visibility == Visibility.Visible)
            {
                PrepareOpen();
            }

            return true;
        }

        /// <summary>
        /// Preview uses the recording texts with the right button always shown. Related courses
        /// hide the right button; other courses show it only when ShowQuestions is set, labelled by
        /// whether the course was answered.
        /// </summary>
        private void UpdateLayout(CoursePlayInfo info)
        {
            if (info.IsPreview)
            {
                LeftButton.Content = "完成录制";
                RightButton.Content = "返回录制";
                RightButton.Visibility = Visibility.Visible;
            }
            else
            {
                LeftButton.Content = "返回";
                RightButton.Content = "答题";

                if (info.IsRelatedCourse)
                {
                    RightButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    RightButton.Visibility = info.ShowQuestions ? Visibility.Visible : Visibility.Collapsed;
                    RightButton.Content = info.Answered ? "查看" : "答题";
                }
            }
        }

        // 打开分享课件
        public void OpenCourse(string guid)
        {
            // Builds a minimal Cloud info holding only the guid and opens it as a guest.
            // ResetPlayerView runs again inside the other overload.
            ResetPlayerView();

            CourseNameTextBlock.Text = string.Empty;

            var info = new CoursePlayInfo
            {
                Guid = guid,
                PlayType = PlayType.Cloud,
                ContentType = DradarelCourseContentType.Dradarel
            };

            OpenCourse(DradarelClientType.Guest, info);
        }

        #endregion

        /// <summary>
        /// Sets _isLocalCourse so TryOpen later reopens through OpenCourse rather than a URL. A
        /// non-zero result re-enables the controls and hides the waiting grid. On success the
        /// FileOpened callback finishes the job.
        /// </summary>
        private void OpenLocalCourse(DradarelCourse dradarelCourse)
        {
            InitCoreAudio();
            _isLocalCourse = true;
            InitDradarelPlayer();
            HideToast();
            SetWaitingText("正在打开课件...");

            if (_dradarelPlayer.OpenCourse(dradarelCourse) != 0)
            {
                EnabelPlayerViewer(true);
                ToastMessage("调用WktPlayer OpenCourse打开失败");
                ShowWaitingGrid(false);
            }
        }

        /// <summary>
        /// Audio is set up only for Dradarel content. The player itself is created later, when
        /// PreparePlay reaches OpenUrl.
        /// </summary>
        private void OpenUrlCourse(int courseId)
        {
            _isLocalCourse = false;

            if (_playInfo.ContentType == DradarelCourseContentType.Dradarel)
            {
                InitCoreAudio();
            }

            PostGetCoursePlayInfoCommand(courseId);
        }

        /// <summary>
        /// Same as OpenUrlCourse but the play info is looked up by guid; both lookups report to
        /// GetCoursePlayInfo_NotifyResult.
        /// </summary>
        private void OpenUrlCourseByGuid(string guid)
        {
            _isLocalCourse = false;

            if (_playInfo.ContentType == DradarelCourseContentType.Dradarel)
            {
                InitCoreAudio();
            }

            PostGetCoursePlayInfoByGuidCommand(guid);
        }

        /// <summary>
        /// Fetches the root URL list that PreparePlay needs for the stream address.
        /// </summary>
        private void PostNewGetRootUrlListCommand()
        {
            var cmd = new CommandOfGetRootUrlList();
            cmd.NotifyResult += GetRootUrlList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On failure the error is shown and the viewer leaves. On success the list is cached in
        /// PublicBusiness for later opens and playback preparation continues.
        /// </summary>
        private void GetRootUrlList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                MessageBox.Show(Application.Current.MainWindow, cmd.GetErrorMessage());
                OnGoback(_playInfo.CourseId, _isWacthLog, _isMarkComment);
            }
            else
            {
                PublicBusiness.RootUrlListModel = (RootUrlListModel)cmd.Model;
                PreparePlay();
            }
        }

        private void PostGetCoursePlayInfoCommand(int courseId)
        {
            var cmd = new CommandOfGetCoursePlayInfo
            {
                UriParam = courseId
            };
            cmd.NotifyResult += GetCoursePlayInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void PostGetCoursePlayInfoByGuidCommand(string guid)
        {
            var cmd = new CommandOfGetCoursePlayInfoByGuid
            {
                UriParam = guid
            };
            cmd.NotifyResult += GetCoursePlayInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A failed request or an empty model leaves the viewer. Otherwise the model is kept for
        /// PreparePlay, which runs at once when the root URL list is cached or after it has been
        /// fetched.
        /// </summary>
        private void GetCoursePlayInfo_NotifyResult(Command cmd)
        {
            HideToast();

            if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                MessageBox.Show(Application.Current.MainWindow, cmd.GetErrorMessage());
                OnGoback(_playInfo.CourseId, _isWacthLog, _isMarkComment);
                ShowWaitingGrid(false);
            }
            else
            {
                _coursePlayInfoModel = (CoursePlayInfoModel)cmd.Model;

                if (PublicBusiness.RootUrlListModel == null)
                {
                    PostNewGetRootUrlListCommand();
                }
                else
                {
                    PreparePlay();
                }
            }
        }

        private void PreparePlay()
        {
            // The full address is the stream-media root followed by the course's video path,
            // joined by plain concatenation.
            var url = PublicBusiness.RootUrlListModel.StreamMediaPlayUrl + _coursePlayInfoModel.VideoUrl;
            var info = new DradarelCacheCourseInfo
            {
                content_version = (int)_coursePlayInfoModel.CourseFileVersion,
                name = _coursePlayInfoModel.Name,
                guid = _coursePlayInfoModel.CourseGuid,
                course_id = _playInfo.CourseId,
                class_id = _playInfo.ClassId
            };
           
            OpenUrl(url, info);
            SetWaitingText("正在打开课件...");
        }

        /// <summary>
        /// 添加观看记录
        /// </summary>
        private void PostAddWatchRecordCommand(string json)
        {
            // Blocks all input to this control until AddCourseWatchRecord_NotifyResult restores
            // it, so the user cannot act during the upload.
            IsHitTestVisible = false;
            ShowWaitingGrid(true);
            SetWaitingText("正在上传播放记录");

            var cmd = new CommandOfAddCourseWatchRecord { DeliveryParam = new WatchRecordParams { strRecord = json } };
            cmd.NotifyResult += AddCourseWatchRecord_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Restores input and hides the waiting grid. The locally held record is cleared only when
        /// the upload succeeded. Goback is raised in both cases, since the player was already
        /// released before the upload.
        /// </summary>
        private void AddCourseWatchRecord_NotifyResult(Command cmd)
        {
            IsHitTestVisible = true;
            ShowWaitingGrid(false);
            SetWaitingText(string.Empty);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write($"添加播放记录偏片断失败：{cmd.GetErrorMessage()}");
            }
            else
            {
                var manager = DradarelPlayRecordManager.Instance();
                var model = manager.CurrentUserPlayRecord();
                model.Clear();
            }

            OnGoback(_playInfo.CourseId, _isWacthLog, _isMarkComment);
        }

        /// <summary>
        /// Returns whether leaving may go on. Only students on courses needing a comment, who have
        /// not commented yet, are prompted. A positive score records the comment and proceeds, a
        /// score of -1 (compared within SiteConst.Tolerance) also proceeds, and any other score
        /// such as 0 cancels leaving.
        /// </summary>
        private bool FinishMakeCommentWithGoback()
        {
            if (_playInfo.NeedComment && (string)MakeCommentButton.Content == CanCommentStr
                && UserConfigInfos.Instance().UserType == UserType.Student)
            {
                var score = SubmitEvaluationWindow.Show(Application.Current.MainWindow, (CommentMode)_infoModel.IsOpen,
                    _playInfo.CourseId, _playInfo.ClassId, true);

                if (score > 0)
                {
                    _isMarkComment = true;
                    ChangedCommentButtonContent(true);
                    return true;
                }
                if (Math.Abs(score + 1) < SiteConst.Tolerance)
                {
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set once a URL course is handed to the player, cleared by ResetPlayerView, and passed to
        /// every Goback raise.
        /// </summary>
        private bool _isWacthLog;
        /// <summary>
        /// Stores the URL and cache info in _playInfo so TryOpen can reopen with the same arguments
        /// after a failure. It creates the player if needed before opening.
        /// </summary>
        private void OpenUrl(string url, DradarelCacheCourseInfo info)
        {
            _playInfo.Url = url;
            _playInfo.ContentVersion = info.content_version;
            _playInfo.Name = info.name;
            _playInfo.Guid = info.guid;

            CourseNameTextBlock.Text = info.name;
            InitDradarelPlayer();
            _dradarelPlayer.OpenUrl(url, info);

            _isWacthLog = true;
        }

        /// <summary>
        /// CoreAudio is created and hooked once but initialised on every call. A failed Init only
        /// warns, and opening continues without volume control.
        /// </summary>
        private void InitCoreAudio()
        {
            if (_coreAudio == null)
            {
                _coreAudio = new CoreAudio();
                _coreAudio.VolumeChanged += _coreAudio_VolumeChanged;
            }

            if (!_coreAudio.Init())
                SelfToastMessage("未找到声音播放设备,声音可能不能播放.");
        }

        /// <summary>
        /// Keeps the volume slider in step with volume changes reported by CoreAudio.
        /// </summary>
        private void _coreAudio_VolumeChanged(float volume)
        {
            PlayerVolume.Value = volume;
        }

        /// <summary>
        /// Clears per-course state before a new open: ids, guid and course on the current
        /// _playInfo, seek and duration state, the time texts and both slider values. It disables
        /// the toolbar and whiteboard until a file-open result re-enables them, and sets the user
        /// back to Guest.
        /// </summary>
        private void ResetPlayerView()
        {
            _playInfo.Reset();
            _playInfo.IsNewCourse = false;
            _playInfo.ClassId = 0;
            _playInfo.CourseId = 0;
            _playInfo.Guid = string.Empty;
            _playInfo.Course = null;

            ShowWaitingGrid(true);
            _seeking = false;
            _opened = false;
            ShowToolbar(true);
            _delayTimer.Start();
            UpdatePlayPauseButton(true);
            _paused = true;
            _duration = 0;
            SetPlayTimeText(0);
            SetDurationText(0);
            _seekTime = 0;
            PlayerSlider.Value = 0;
            PlayerSlider.CacheValue = 0;
            _userType = DradarelClientType.Guest;
            EnabelPlayerViewer(false);
            _isWacthLog = false;

            PlayerVolume.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Differs from ToastMessage only in the fifth argument passed to Toaster.Toast (300
        /// instead of 0).
        /// </summary>
        private void SelfToastMessage(string message)
        {
            Toaster.Toast(this, message, false, 0, 300, PlacementMode.Center, 2000);
        }

        private void HideToast()
        {
            Toaster.HideToastViewer();
        }

        /// <summary>
        /// Asks for the current account's comment status on this course and class. TypeCode is 2
        /// for students and 1 for every other user type.
        /// </summary>
        private void PostNewGetCourseCommentInfoCommand(int courseId, int classId)
        {
            var cmd = new CommandOfGetCourseCommented
            {
                DeliveryParam = new CourseCommentInfoParams
                {
                    AccountId = UserConfigInfos.Instance().Id,
                    CourseId = courseId,
                    TypeCode = _userType == DradarelClientType.Student ? 2 : 1,
                    ClassId = classId
                }
            };
            cmd.NotifyResult += GetCourseCommentInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On failure only a toast is shown and the course is not opened. On success the comment
        /// button is shown unless IsOpen is 0, its text follows IsCommented, and then the deferred
        /// open runs.
        /// </summary>
        private void GetCourseCommentInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            _infoModel = (CourseCommentStatusModel)cmd.Model;
            MakeCommentButton.Visibility = _infoModel.IsOpen == 0 ? Visibility.Collapsed : Visibility.Visible;
            ChangedCommentButtonContent(_infoModel.IsCommented);
            OpenCourse();
        }

        /// <summary>
        /// Tears down in order: player, fullscreen, answer overlay, then Goback, which releases the
        /// player a second time harmlessly.
        /// </summary>
        public void Dispose()
        {
            UninitializeDradarelPlayer();
            ExitFullscreen();
            HideAnswerQuestionControl();
            OnGoback(_playInfo.CourseId, _isWacthLog, _isMarkComment);
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message, false, 0, 0, PlacementMode.Center, 2000);
        }

        /// <summary>
        /// Toggles only the lower toolbar and the whiteboard area; the upper toolbar with the back
        /// button stays usable.
        /// </summary>
        private void EnabelPlayerViewer(bool enbale)
        {
            DownerToolbar.IsEnabled = enbale;
            WhiteboardGrid.IsEnabled = enbale;
        }

        private void ShowWaitingGrid(bool visible)
        {
            WaitingGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SetWaitingText(string text)
        {
            WaitingTextBlock.Text = text;
        }

        private bool _isLocalCourse;
        private CoursePlayInfoModel _coursePlayInfoModel;

        #region continue record

        /// <summary>
        /// Created on first use and reused afterwards; its Notify event is hooked only at creation.
        /// </summary>
        private ContinueRecordWindow _continueRecordWindow;
        /// <summary>
        /// Set on stylus down and cleared on stylus up. It makes the mouse left-button-down that
        /// WPF promotes from a stylus press skip the toolbar toggle and fullscreen already handled
        /// by the stylus handler.
        /// </summary>
        private bool _stylusDone;

        private ContinueRecordWindow ContinueRecordWindow()
        {
            if (_continueRecordWindow == null)
            {
                _continueRecordWindow = new ContinueRecordWindow
                {
                    Owner = Application.Current.MainWindow
                };
                _continueRecordWindow.Notify += window_Notify;
            }

            return _continueRecordWindow;
        }

        private void window_Notify(ContinueRecordFlag flag)
        {
            // Cancel resumes only if playback was running before FinishPreview paused it. Continue
            // releases the player and resumes recording without a position (-1).
            switch (flag)
            {
                case ContinueRecordFlag.Cancel:
                    if (!_lastPaused)
                    {
                        ContinuePlay();
                    }
                    break;

                // The position is read in milliseconds before the player is closed, since closing
                // clears _dradarelPlayer.
                case ContinueRecordFlag.Cover:
                    ExitFullscreen();
                    var mediaTime = _dradarelPlayer.MediaTime();
                    UninitializeDradarelPlayer();
                    OnContinueRecord(mediaTime);
                    break;

                case ContinueRecordFlag.Continue:
                    ExitFullscreen();
                    UninitializeDradarelPlayer();
                    OnContinueRecord(-1);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// A single click toggles the toolbars and a double click toggles fullscreen, unless a
        /// stylus press already handled this input.
        /// </summary>
        private void Whiteboard_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(_stylusDone)
                return;

            ReverseToolbarVisibility();

            if (e.ClickCount == 2)
            {
                DoFullscreen();
            }
        }

        private void Whiteboard_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Marks the event handled and sets _stylusDone, so the promoted mouse press is ignored. A
        /// double tap toggles fullscreen.
        /// </summary>
        private void Whiteboard_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
            _stylusDone = true;
            ReverseToolbarVisibility();

            if (e.TapCount == 2)
            {
                DoFullscreen();
            }
        }

        private void Whiteboard_OnStylusUp(object sender, StylusEventArgs e)
        {
            _stylusDone = false;
        }

        /// <summary>
        /// Hiding stops the auto-hide timer. Showing restarts it only while playing, so a paused
        /// player keeps its toolbars.
        /// </summary>
        private void ReverseToolbarVisibility()
        {
            if (UpperToolbar.Visibility == Visibility.Visible)
            {
                ShowToolbar(false);
                _delayTimer.Stop();
            }
            else
            {
                ShowToolbar(true);
                if (!_paused)
                {
                    _delayTimer.Start();
                }
            }
        }
        #region fullscreen

        private void OnFullscreen(object sender, RoutedEventArgs e)
        {
            DoFullscreen();
        }

        /// <summary>
        /// Toggles the main window between fullscreen and normal, with the button style updated to
        /// match before the switch. It does nothing when there is no main window.
        /// </summary>
        private void DoFullscreen()
        {
            var window = Application.Current.MainWindow;
            if (window == null)
                return;

            if (window.IsFullscreen())
            {
                ChangeFullscreenButtonStyle(false);
                window.ExitFullscreen();
            }
            else
            {
                ChangeFullscreenButtonStyle(true);
                window.GoFullscreen();
            }
        }

        /// <summary>
        /// Always leaves fullscreen, whatever the current state, and resets the button style. It is
        /// used whenever the viewer is left or hands off to recording.
        /// </summary>
        private void ExitFullscreen()
        {
            var window = Application.Current.MainWindow;
            if (window != null)
            {
                ChangeFullscreenButtonStyle(false);
                window.ExitFullscreen();
            }
        }

        /// <summary>
        /// FindResource throws when a style key is missing; the exception is logged and the button
        /// keeps its current style.
        /// </summary>
        private void ChangeFullscreenButtonStyle(bool isFullscreen)
        {
            try
            {
                var style = (Style)(isFullscreen
                    ? Application.Current.MainWindow.FindResource("ExitFullscreenButtonStyle")
                    : Application.Current.MainWindow.FindResource("FullscreenButtonStyle"));

                FullscreenButton.Style = style;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        #endregion

        /// <summary>
        /// Toggles the volume popup and restarts auto-hide, so the toolbars, and the popup with
        /// them, close again after a pause in interaction.
        /// </summary>
        private void OnShowPlayerVolume(object sender, RoutedEventArgs e)
        {
            PlayerVolume.Visibility = PlayerVolume.Visibility == Visibility.Visible
                ? Visibility.Collapsed
                : Visibility.Visible;
            _delayTimer.Start();
        }
    }
}
