/*
 * Plays a recorded course inside a WPF control. A native DradarelPlayer decodes the course and
 * reports frames, state changes, progress ticks and stops through callbacks. The control paints
 * frames into a 1280x720 bitmap and drives the play/pause buttons, progress slider, volume slider
 * and auto-hiding toolbars. Opening happens in two stages: the public OpenCourse overloads only
 * store a CoursePlayInfo and a pending PlayCourseMode, and the open runs at Background dispatcher
 * priority once the control is visible, either straight from a local course or after business
 * commands fetch play info and the stream root URL. Engine callbacks may arrive off the UI thread,
 * so each one re-posts itself to the dispatcher before touching the UI. Quiz, rating, picture and
 * continue-recording overlays pause playback, record in _lastPaused whether to resume afterwards,
 * and the engine is torn down on unload, main window close, Dispose or leaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Student.MyClass;
using VeldaRel.PictureLooker;
using VeldaRel.Util.Paged;
using System.Runtime.InteropServices;
using VeldaRel.Log;
using AutoStopEventHandle = VeldaRel.Bridger.AutoStopEventHandle;
using FileStateChangedEventHandle = VeldaRel.Bridger.FileStateChangedEventHandle;
using PlayerTimerEventHanlde = VeldaRel.Bridger.PlayerTimerEventHanlde;
using StateChangedEventHanlde = VeldaRel.Bridger.StateChangedEventHanlde;
using SubmitQuestionEndEventHandle = VeldaRel.Pages.Student.MyClass.SubmitQuestionEndEventHandle;

namespace VeldaRel.Pages.RecordPlay
{
    public partial class PlayerViewer : UserControl, IInClassStudentSponsor
    {
        /// <summary>
        /// Native playback engine, created by InitDradarelPlayer and set back to null by
        /// UninitializeDradarelPlayer. Most members call it without a null check and so need an
        /// open course first; ShowBufferingHint and OnMakeComment check for null.
        /// </summary>
        private DradarelPlayer _dradarelPlayer;
        /// <summary>
        /// 定时隐藏工具栏
        /// </summary>
        private readonly DelayTimer _delayTimer;
        /// <summary>
        /// 拖动时的延时跳转时间
        /// </summary>
        private readonly DelayTimer _seekDelayTimer;
        /// <summary>
        /// 拖动后等待内部跳转完成取消_seeking的时间
        /// </summary>
        private readonly DelayTimer _seekCancelTimer;
        /// <summary>
        /// True while a slider seek is pending or in flight. PlayerTimer skips its position update
        /// while it is set, so the slider keeps the target instead of snapping back before the
        /// engine finishes seeking. The _seekCancelTimer tick and ResetPlayerView clear it.
        /// </summary>
        private bool _seeking;
        /// <summary>
        /// Course length in whole seconds, from the engine's Duration() in milliseconds divided by
        /// 1000. It is zero until the file opens, and every slider fraction checks for zero before
        /// dividing by it.
        /// </summary>
        private int _duration;
        /// <summary>
        /// Mirrors the engine's paused state as reported by StateChanged and AutoStop. While it is
        /// true, CanHideToolbar refuses to auto-hide the toolbars.
        /// </summary>
        private bool _paused;
        /// <summary>
        /// Records whether the engine was already paused when an overlay or dialog took over. The
        /// close handlers resume playback only when it is false.
        /// </summary>
        private bool _lastPaused;
        /// <summary>
        /// Target position in milliseconds for the next debounced seek. It is built from the slider
        /// fraction truncated to whole seconds, then multiplied by 1000.
        /// </summary>
        private int _seekTime;
        /// <summary>
        /// Reset to Guest by ResetPlayerView. It decides the IsStudent flag in the rating view and
        /// the TypeCode of the comment request.
        /// </summary>
        private DradarelClientType _userType = DradarelClientType.Guest;

        /// <summary>
        /// Replaced by the object passed to OpenCourse. OpenUrl writes the resolved URL, version,
        /// name and guid back into it, so TryOpen can reopen the same course later.
        /// </summary>
        private CoursePlayInfo _playInfo = new CoursePlayInfo();
        /// <summary>
        /// True while PlayerViewer_Closed is subscribed to the main window's Closed event, so the
        /// Unloaded handler unsubscribes it only once.
        /// </summary>
        private bool _addClosedWin;
        private CoreAudio _coreAudio;
        /// <summary>
        /// Frame target for InvalidateRect. It uses Rgb24, so each pixel takes three bytes of the
        /// copied engine image.
        /// </summary>
        private WriteableBitmap _whiteboardBitmap;
        /// <summary>
        /// 是否预览录制模式
        /// </summary>
        private bool _isPreview;
        /// <summary>
        /// 是否有答题
        /// </summary>
        private bool _canHasQuestion;
        /// <summary>
        /// 答题视图
        /// </summary>
        private AnswerOrWatchQuestionControl _answerQuestionControl;
        /// <summary>
        /// 图片浏览器
        /// </summary>
        private PictureWatcher _pictureWatcher;
        /// <summary>
        /// 评分评论视图
        /// </summary>
        private MakeRatingAndCommentViewer _markRatingViewer;
        /// <summary>
        /// Quiz list for the current course. Command_NotifyResult fills it, and ResetPlayerView and
        /// UpdateAnswerList clear it, so Loaded stays false until an answer-list request returns.
        /// </summary>
        private readonly AnswerListViewModel _answerListViewModel = new AnswerListViewModel();
        /// <summary>
        /// 拖动进行中
        /// </summary>
        private bool _draging;
        /// <summary>
        /// 音量拖动进行中
        /// </summary>
        private bool _dragingVolume;
        /// <summary>
        /// Pending open request set by the public OpenCourse. The private OpenCourse consumes it
        /// once, and it is cleared whenever the control becomes hidden.
        /// </summary>
        private PlayCourseMode _openCourseAction;
        /// <summary>
        /// Set when the engine reports the file opened, and cleared on open failure and by
        /// ResetPlayerView. TryOpen does nothing while it is true.
        /// </summary>
        private bool _opened;

        /// <summary>
        /// Chooses how TryOpen reopens: with the stored DradarelCourse when true, or with the
        /// stored URL and cache info otherwise.
        /// </summary>
        private bool _isLocalCourse;
        /// <summary>
        /// Play info returned by the server for URL and cloud opens. PreparePlay and
        /// AddWatchLog_NotifyResult build the stream URL and cache info from it.
        /// </summary>
        private CoursePlayInfoModel _coursePlayInfoModel;

        /// <summary>
        /// Passed along with every Goback. It is set once a URL open is sent or a watch-log request
        /// returns, and cleared by ResetPlayerView, so a local course reports false.
        /// </summary>
        private bool _isWacthLog;

        /// <summary>
        /// Comment and rating summary, loaded only when NeedComment is set. OnMakeComment reads it;
        /// MakeCommentButton is made visible only in the handler that assigns it.
        /// </summary>
        private CourseCommentInfoModel _infoModel;
        /// <summary>
        /// Created on first use by ContinueRecordWindow() and reused for later previews.
        /// </summary>
        private ContinueRecordWindow _continueRecordWindow;

        public PlayerViewer()
        {
            InitializeComponent();

            // Three DelayTimers drive the UI. The first is a 4000 ms toolbar auto-hide. The second
            // is a 500 ms debounce before a slider seek is sent. The third is a 300 ms wait after
            // the seek before progress updates resume.
            _delayTimer = new DelayTimer(4000);
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            _seekDelayTimer = new DelayTimer(500);
            _seekDelayTimer.TimerTick += _seekDelayTimer_TimerTick;
            _seekCancelTimer = new DelayTimer(300);
            _seekCancelTimer.TimerTick += _seekCancelTimer_TimerTick;

            _addClosedWin = true;

            // Subscribing to the main window's Closed event releases the engine even when the
            // control is never unloaded. _addClosedWin records that the handler still has to be
            // removed.
            Application.Current.MainWindow.Closed += PlayerViewer_Closed;
        }

        /// <summary>
        /// 主窗口关闭，则资源释放
        /// </summary>
        void PlayerViewer_Closed(object sender, EventArgs e)
        {
            UninitializeDradarelPlayer();
        }

        private void PlayerViewer_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size size = e.NewSize;
            // 0.5625 equals 720/1280, the height-to-width ratio of the engine frame and the
            // whiteboard bitmap, so ContentGrid keeps the frame's proportions within the new size.
            Size containerSize = WindowParameters.GetSameRatioSize(0.5625, size.Width, size.Height);
            ContentGrid.Width = containerSize.Width;
            ContentGrid.Height = containerSize.Height;
        }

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
        /// TimeConverter receives whole seconds here, and every caller converts the engine's
        /// milliseconds before calling.
        /// </summary>
        private void SetPlayTimeText(int time)
        {
            string timeString = TimeConverter.SecondToMinuteString(time);
            PlayTimeTextBlock.Text = timeString;
        }

        private void SetDurationText(int time)
        {
            string timeString = TimeConverter.SecondToMinuteString(time);
            DurationTextBlock.Text = timeString;
        }

        /// <summary>
        /// Called through IInClassStudentSponsor. Whatever the new state, it closes each overlay
        /// this control opened, raises Goback with the current course and reports 0.
        /// </summary>
        public int InClassStateChanged(VeldaRel.Bridger.DradarelInClassState state)
        {
            HideMarkRatingViewer();
            HideAnswerQuestionControl();
            HidePictureWatcher();

            OnGoback(_playInfo.CourseId, _isWacthLog);

            return 0;
        }

        private void CreateWriteableBitmap(int width, int height)
        {
            // The size has to match the engine's Init size, because InvalidateRect writes each
            // rectangle at the same coordinates it has in the engine frame.
            _whiteboardBitmap = new WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Rgb24, System.Windows.Media.Imaging.BitmapPalettes.Halftone256);
            WhiteboardImage.Source = _whiteboardBitmap;
        }

        /// <summary>
        /// Frame callback from the engine. It copies width*height*3 bytes of the engine image into
        /// a managed array on the calling thread, then queues the write on the UI dispatcher. The
        /// queued work therefore reads only the managed copy, never the engine buffer after the
        /// callback has returned. A 1280x720 frame copies 2,764,800 bytes per call, however small
        /// the dirty rectangle is.
        /// </summary>
        private int _dradarelPlayer_InvalidateRect(ref DradarelImage image, ref DradarelRect rect)
        {
            try
            {
                // Application.Current is null during shutdown, when there is no dispatcher to post
                // to. The callback is then dropped with a 0 result.
                if (Application.Current == null)
                {
                    return 0;
                }
                Int32Rect rc = new Int32Rect(rect.X, rect.Y, rect.W, rect.H);
                int srcPitch = image.pitch;
                int srcSize = image.width * image.height * 3;
                byte[] srcBytes = new byte[srcSize];
                Marshal.Copy(image.data, srcBytes, 0, srcBytes.Length);

                Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new Action(
                        () =>
                        {
                            // WritePixels needs a fixed address, so the array is pinned only for
                            // the duration of the write. When no bitmap exists the frame is
                            // dropped.
                            GCHandle gch = GCHandle.Alloc(srcBytes, GCHandleType.Pinned);
                            IntPtr srcIntPtr = gch.AddrOfPinnedObject();
                            if (_whiteboardBitmap != null)
                                _whiteboardBitmap.WritePixels(rc, srcIntPtr, srcSize, srcPitch, rc.X, rc.Y);

                            if (gch.IsAllocated)
                                gch.Free();
                        }
                        ));
                return 0;
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
            return 0;
        }

        /// <summary>
        /// Engine notice that playback stopped on its own. On the UI thread it rewinds the position
        /// and display outside preview mode, then marks the control paused and shows the play
        /// button.
        /// </summary>
        private int _dradarelPlayer_AutoStop()
        {
            try
            {
                if (Application.Current == null)
                {
                    return 0;
                }
                // Engine callbacks can arrive on a non-UI thread. In that case the handler
                // re-posts itself with BeginInvoke and returns 0 at once, and the second run, now
                // on the UI thread, takes this branch. Every engine callback below follows the
                // same pattern.
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    // 保证将时间设置为0也能保存记录。
                    if (!_isPreview)
                    {
                        SeekTime(0);
                        SetPlayTimeText(0);
                        PlayerSlider.Close();
                    }

                    // Marking the control paused also keeps CanHideToolbar from hiding the
                    // toolbars after the stop.
                    _paused = true;
                    UpdatePlayPauseButton(true);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new AutoStopEventHandle(_dradarelPlayer_AutoStop));
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
            return 0;
        }

        /// <summary>
        /// Periodic engine tick. Flag 0 refreshes the position, flag 1 refreshes the buffering
        /// display, and any other flag is ignored.
        /// </summary>
        private int _dradarelPlayer_PlayerTimer(int flag)
        {
            try
            {
                if (Application.Current == null)
                {
                    return 0;
                }
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    if (flag == 0)
                    {
                        // Skipped while a seek is pending, so the slider keeps showing the chosen
                        // target.
                        if (!_seeking)
                        {
                            // MediaTime is in milliseconds and is truncated to whole seconds. For
                            // example, 90,500 ms in a 180 s course gives 90 and a slider value of
                            // 0.5.
                            int curTime = _dradarelPlayer.MediaTime() / 1000;
                            SetPlayTimeText(curTime);
                            // With zero duration no file is open yet, and the slider stays at the
                            // start instead of receiving an infinite or NaN fraction.
                            if (_duration > 0)
                            {
                                PlayerSlider.Value = (double)curTime / _duration;
                            }
                            else
                            {
                                PlayerSlider.Value = 0;
                            }
                        }
                    }
                    else if (flag == 1)
                    {
                        ShowBufferingHint();
                    }
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new PlayerTimerEventHanlde(_dradarelPlayer_PlayerTimer), flag);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
            return 0;
        }

        /// <summary>
        /// File lifecycle callback. Closed and OpenFailed zero the times and duration, and
        /// OpenFailed also shows the description in a toast. Opened reads the duration, starts
        /// playback from 0 and starts the follow-up requests.
        /// </summary>
        private int _dradarelPlayer_FileStateChanged(DradarelPlayerFileState fileState, string description)
        {
            try
            {
                if (Application.Current == null)
                {
                    return 0;
                }
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    switch (fileState)
                    {
                        case DradarelPlayerFileState.DradarelPlayerFileClosed:
                            UpdatePlayPauseButton(true);
                            SetPlayTimeText(0);
                            SetDurationText(0);
                            _duration = 0;
                            break;
                        case DradarelPlayerFileState.DradarelPlayerFileOpenFailed:
                            _opened = false;
                            // Re-enables the controls that ResetPlayerView disabled, so the
                            // toolbar works again after a failed open.
                            EnabelPlayerViewer(true);
                            UpdatePlayPauseButton(true);
                            SetPlayTimeText(0);
                            SetDurationText(0);
                            _duration = 0;
                            ToastMessage("打开课件失败." + description);
                            ShowWaitingGrid(false);
                            break;
                        case DradarelPlayerFileState.DradarelPlayerFileOpened:
                            _opened = true;
                            EnabelPlayerViewer(true);
                            UpdatePlayPauseButton(true);
                            SetPlayTimeText(0);
                            // Duration arrives in milliseconds. For a 245,700 ms course, _duration
                            // becomes 245 and the end label shows that.
                            _duration = _dradarelPlayer.Duration() / 1000;

                            LogHelper.Write("DradarelPlayerFileState.DradarelPlayerFileOpened:" + _duration);

                            SetDurationText(_duration);
                            PlayerSlider.Value = 0;
                            _dradarelPlayer.Play(0);
                            // When comments are needed, the comment-info response requests the
                            // answer list itself if _canHasQuestion is set. From here the list is
                            // requested on one path or the other, not both.
                            if (_playInfo.NeedComment)
                            {
                                PostNewGetCourseCommentInfoCommand(_playInfo.CourseId, _playInfo.ClassId);
                            }
                            else if (_canHasQuestion)
                            {
                                PostNewGetAnswerListCommand(_playInfo.ClassId, _playInfo.CourseId);
                            }
                            break;
                        case DradarelPlayerFileState.DradarelPlayerFileOpening:
                            break;
                    }
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new FileStateChangedEventHandle(_dradarelPlayer_FileStateChanged), fileState, description);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
            return 0;
        }

        /// <summary>
        /// 播放状态变化
        /// </summary>
        /// <param name="state">播放状态</param>
        private int _dradarelPlayer_StateChanged(DradarelPlayerState state)
        {
            try
            {
                if (Application.Current == null)
                {
                    return 0;
                }
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    // Paused lets the system sleep and keeps the toolbars up. Playing blocks sleep
                    // and starts the auto-hide countdown. Buffering shows the waiting overlay with
                    // the generic hint, which ShowBufferingHint later replaces with a percentage.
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
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
            return 0;
        }

        /// <summary>
        /// Positions here are in milliseconds, as the slider handlers build them.
        /// </summary>
        private void SeekTime(int time)
        {
            _dradarelPlayer.Seek(time);
        }

        /// <summary>
        /// 设置播放器模式
        /// </summary>
        /// <param name="isPreview">是否预览录制模式</param>
        /// <param name="canHasQuestion">是否允许有试题</param>
        /// <param name="isRelevantCourse">是否是相关资源</param>
        public void SetPlayerMode(bool isPreview, bool canHasQuestion, bool isRelevantCourse)
        {
            // In preview mode both buttons serve recording and the right one is always shown.
            // Otherwise the left button goes back, and the right one opens the quiz, hidden for
            // relevant-resource courses and for courses without questions.
            _isPreview = isPreview;
            _canHasQuestion = canHasQuestion;

            if (isPreview)
            {
                LeftButton.Content = "完成录制";
                RightButton.Content = "返回录制";
                RightButton.Visibility = Visibility.Visible;
            }
            else
            {
                LeftButton.Content = "返回";
                RightButton.Content = "答题";
                if (isRelevantCourse)
                {
                    RightButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    RightButton.Visibility = canHasQuestion ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 更新答题列表
        /// </summary>
        public void UpdateAnswerList()
        {
            // Reset has to come first because Command_NotifyResult appends to Items. Without it,
            // the reloaded list would hold every question twice.
            _answerListViewModel.Reset();
            PostNewGetAnswerListCommand(_playInfo.ClassId, _playInfo.CourseId);
        }

        /// <summary>
        /// 完成录制
        /// </summary>
        public event FinishRecordEventHandle FinishRecord;

        protected virtual void OnFinishRecord()
        {
            // Copying the delegate to a local before the null check means a handler removed
            // between the check and the call cannot turn it into a null invocation. The other
            // raisers below do the same.
            FinishRecordEventHandle temp = FinishRecord;
            if (temp != null) temp();
        }

        /// <summary>
        /// 继续录制
        /// </summary>
        public event ContinueRecordEventHandle ContinueRecord;

        protected virtual void OnContinueRecord(int time)
        {
            ContinueRecordEventHandle temp = ContinueRecord;
            if (temp != null) temp(time);
        }

        /// <summary>
        /// 返回
        /// </summary>
        public event GobackEventHandle Goback;

        protected virtual void OnGoback(int courseId, bool isWacthLog)
        {
            GobackEventHandle temp = Goback;
            if (temp != null) temp(courseId, isWacthLog);
        }

        /// <summary>
        /// Opens the quiz overlay and passes the loaded questions from index 0, together with the
        /// CanAnswer flag computed by Command_NotifyResult.
        /// </summary>
        private void OnAnswer(AnswerListViewModel answerListViewModel, bool pause)
        {
            IntoAnswerQuestionControl();
            _answerQuestionControl.Config(answerListViewModel.ClassId, answerListViewModel.CourseId, answerListViewModel.Items, 0, answerListViewModel.CanAnswer);
        }

        private void IntoAnswerQuestionControl()
        {
            ShowAnswerQuestionControl();

            // The whole player is disabled while the quiz overlay is up.
            // AnswerQuestionControl_OnGoBack enables it again.
            IsEnabled = false;
            App.InClassStudent().AddSponsor(_answerQuestionControl);
        }

        private void ShowAnswerQuestionControl()
        {
            // The overlay is created once per opening, added to the app's view container and
            // registered as an in-class sponsor. HideAnswerQuestionControl undoes each step and
            // drops the instance.
            if (_answerQuestionControl == null)
            {
                _answerQuestionControl = new AnswerOrWatchQuestionControl();
                _answerQuestionControl.Complete += AnswerQuestionControl_OnGoBack;
                _answerQuestionControl.SubmitQuestionEnd += AnswerQuestionControl_OnSubmitQuestionEnd;
                App.ViewContainer().Add(_answerQuestionControl);
                App.InClassStudent().AddSponsor(_answerQuestionControl);
            }
        }

        private void HideAnswerQuestionControl()
        {
            if (_answerQuestionControl != null)
            {
                App.InClassStudent().RemoveSponsor(_answerQuestionControl);
                App.ViewContainer().Remove(_answerQuestionControl);
                _answerQuestionControl.Complete -= AnswerQuestionControl_OnGoBack;
                _answerQuestionControl.SubmitQuestionEnd -= AnswerQuestionControl_OnSubmitQuestionEnd;
                _answerQuestionControl = null;
            }
        }

        /// <summary>
        /// When the quiz overlay completes, the player is enabled again. Playback resumes only if
        /// it was playing when the overlay opened.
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
        /// After a submission, UpdateQuestion subscribers receive the course and answer count. The
        /// list is then reloaded so CanAnswer and the button text reflect the new answers.
        /// </summary>
        private void AnswerQuestionControl_OnSubmitQuestionEnd(int courseId, int answerCount)
        {
            UpdateQuestion(courseId, answerCount);
            UpdateAnswerList();
        }

        /// <summary>
        /// 通知更新试题
        /// </summary>
        public event UpdateQuestionEventHandle UpdateQuestion;

        protected virtual void OnUpdateQuestion(int courseid, int answercount)
        {
            UpdateQuestionEventHandle temp = UpdateQuestion;
            if (temp != null) temp(courseid, answercount);
        }

        /// <summary>
        /// The picture viewer is created only when none exists and is added to the view container.
        /// </summary>
        private void ShowPictureWatcher()
        {
            if (_pictureWatcher == null)
            {
                _pictureWatcher = new PictureWatcher();
                _pictureWatcher.GoBack += PictureWatcher_OnGoBack;
                App.ViewContainer().Add(_pictureWatcher);
            }
        }

        /// <summary>
        /// Removes the viewer from the view container and drops the reference, so the next
        /// ShowPictureWatcher builds a fresh one.
        /// </summary>
        private void HidePictureWatcher()
        {
            if (_pictureWatcher != null)
            {
                App.ViewContainer().Remove(_pictureWatcher);
                _pictureWatcher.GoBack += PictureWatcher_OnGoBack;
                _pictureWatcher = null;
            }
        }

        private void PictureWatcher_OnGoBack()
        {
            HidePictureWatcher();
        }

        /// <summary>
        /// The engine is released and fullscreen left before anything else, so leaving always stops
        /// playback. In preview mode it raises FinishRecord.
        /// </summary>
        private void OnClickLeftButton(object sender, RoutedEventArgs e)
        {
            UninitializeDradarelPlayer();
            ExitFullscreen();

            if (_isPreview)
            {
                OnFinishRecord();
            }
            else
            {
                // For Cloud and Resource play types, the current user's record is posted when its
                // JSON is not blank, and Goback then waits for that request's result. In every
                // other case Goback is raised at once.
                if (_playInfo.PlayType == PlayType.Cloud || _playInfo.PlayType == PlayType.Resource)
                {
                    DradarelPlayRecordManager manager = DradarelPlayRecordManager.Instance();
                    DradarelPlayRecord playRecord = manager.CurrentUserPlayRecord();
                    if (playRecord != null)
                    {
                        string json = playRecord.RecordJson();
                        if (!string.IsNullOrWhiteSpace(json))
                        {
                            PostAddWatchRecordCommand(json);
                            return;
                        }
                    }
                }
                OnGoback(_playInfo.CourseId, _isWacthLog);
            }
        }

        /// <summary>
        /// In preview mode it pauses, then either continues recording directly or asks through
        /// ContinueRecordWindow. Otherwise it opens the quiz once the list is loaded and not empty,
        /// and with no quiz it only leaves fullscreen.
        /// </summary>
        private void OnClickRightButton(object sender, RoutedEventArgs e)
        {
            if (_isPreview)
            {
                _lastPaused = _dradarelPlayer.State() == DradarelPlayerState.DradarelPlayerPaused;
                _dradarelPlayer.Pause();
                int duration = _dradarelPlayer.Duration() / 1000;
                // duration is an int of whole seconds, so this test holds only when Duration() is
                // under 1000 ms. For example, 800 ms gives 0, and recording continues without the
                // dialog.
                if (duration < 0.5)
                {
                    OnContinueRecord(-1);
                    ExitFullscreen();
                }
                else
                {
                    ContinueRecordWindow window = ContinueRecordWindow();
                    window.SetTime(_dradarelPlayer.MediaTime() / 1000, _dradarelPlayer.Duration() / 1000);
                    // The user's choice from the modal dialog is handled in window_Notify.
                    window.ShowDialog();
                }
            }
            else
            {
                if (_canHasQuestion)
                {
                    // Loaded turns true when the answer-list request returns, whether or not it
                    // succeeded. This message therefore appears only while the request is
                    // outstanding or was never sent.
                    if (!_answerListViewModel.Loaded)
                    {
                        ToastMessage("答题列表正在加载中,请稍候...");
                        return;
                    }
                    if (_answerListViewModel.Items == null || _answerListViewModel.Items.Count == 0)
                    {
                        ToastMessage("当前课件没有测验题.");
                        return;
                    }
                    // The state is sampled before pausing, so closing the overlay can restore it.
                    bool pause = _dradarelPlayer.State() == DradarelPlayerState.DradarelPlayerPaused;
                    _lastPaused = pause;
                    _dradarelPlayer.Pause();
                    OnAnswer(_answerListViewModel, pause);
                }
                else
                {
                    Window window = Application.Current.MainWindow;
                    if (window != null)
                    {
                        window.ExitFullscreen();
                    }
                }
            }
        }

        /// <summary>
        /// Pauses playback, remembering the prior state, and opens the rating view configured from
        /// _infoModel. IsOpen is cast directly to CommentMode, and the averages are converted to
        /// double.
        /// </summary>
        private void OnMakeComment(object sender, RoutedEventArgs e)
        {
            if (_dradarelPlayer != null)
            {
                _lastPaused = _dradarelPlayer.State() == DradarelPlayerState.DradarelPlayerPaused;
                _dradarelPlayer.Pause();
            }
            ShowMarkRatingViewer();
            // IsStudent uses the same _userType test that chose TypeCode 2 instead of 1 when the
            // comment info was requested.
            CommentConfigInfo info = new CommentConfigInfo
            {
                IsGetInfo = true,
                IsStudent = _userType == DradarelClientType.Student,
                Rating = Convert.ToDouble(_infoModel.Average),
                RatingOfTeacher = Convert.ToDouble(_infoModel.AverageOfTeacher),
                RatingOfStudent = Convert.ToDouble(_infoModel.AverageOfStudent),
                Mode = (CommentMode)_infoModel.IsOpen,
                IsComment = _infoModel.IsComment
            };
            _markRatingViewer.Config(info, _playInfo.CourseId, _playInfo.ClassId);
        }

        /// <summary>
        /// Created only when absent and added to the view container. HideMarkRatingViewer removes
        /// it, detaches both handlers and drops the reference.
        /// </summary>
        private void ShowMarkRatingViewer()
        {
            if (_markRatingViewer == null)
            {
                _markRatingViewer = new MakeRatingAndCommentViewer();
                _markRatingViewer.RatingChanged += _markRatingViewer_RatingChanged;
                _markRatingViewer.Complete += _markRatingViewer_Complete;

                App.ViewContainer().Add(_markRatingViewer);
            }
        }

        private void HideMarkRatingViewer()
        {
            if (_markRatingViewer != null)
            {
                App.ViewContainer().Remove(_markRatingViewer);
                _markRatingViewer.RatingChanged -= _markRatingViewer_RatingChanged;
                _markRatingViewer.Complete -= _markRatingViewer_Complete;

                _markRatingViewer = null;
            }
        }

        /// <summary>
        /// A new rating marks the loaded summary as commented, so reopening the rating view passes
        /// IsComment as true.
        /// </summary>
        void _markRatingViewer_RatingChanged(double rating)
        {
            if (_infoModel != null)
            {
                _infoModel.IsComment = true;
            }
        }

        /// <summary>
        /// As with the quiz overlay, playback resumes on close only if it was playing when the view
        /// opened.
        /// </summary>
        private void _markRatingViewer_Complete()
        {
            HideMarkRatingViewer();

            if (!_lastPaused)
            {
                ContinuePlay();
            }
        }
        /// <summary>
        /// Creates the engine once. Later calls return early until UninitializeDradarelPlayer runs,
        /// so repeated opens reuse the same engine and subscriptions. The Init size matches
        /// CreateWriteableBitmap. Any exception is shown in a toast and logged.
        /// </summary>
        private void InitDradarelPlayer()
        {
            try
            {
                if (_dradarelPlayer != null)
                {
                    return;
                }
                // The comment button stays hidden until comment info arrives with a non-zero
                // IsOpen.
                MakeCommentButton.Visibility = Visibility.Collapsed;
                _dradarelPlayer = new DradarelPlayer();
                _dradarelPlayer.Init(new DradarelSize
                {
                    w = 1280,
                    h = 720
                });
                _dradarelPlayer.SetCacheManager(App.TempDradarelCourseManager(), App.CacheDradarelCourseManager());

                _dradarelPlayer.StateChanged += _dradarelPlayer_StateChanged;
                _dradarelPlayer.FileStateChanged += _dradarelPlayer_FileStateChanged;
                _dradarelPlayer.PlayerTimer += _dradarelPlayer_PlayerTimer;
                _dradarelPlayer.AutoStop += _dradarelPlayer_AutoStop;
                _dradarelPlayer.InvalidateRect += _dradarelPlayer_InvalidateRect;

                CreateWriteableBitmap(1280, 720);

                // Starts the auto-hide countdown and discards any pending seek timers.
                SetTimer(true);
            }
            catch (Exception e)
            {
                ToastMessage("初始化播放内核出现异常：" + e.Message);
                LogHelper.WriteException(e);
            }

        }

        /// <summary>
        /// Teardown stops the timers first, so no queued seek or hide tick reaches the engine after
        /// it is gone. It then detaches the volume handler and releases the engine. A second call
        /// finds _dradarelPlayer null and stops after the timers and audio.
        /// </summary>
        private void UninitializeDradarelPlayer()
        {
            _delayTimer.Stop();
            _seekCancelTimer.Stop();
            _seekDelayTimer.Stop();
            if (_coreAudio != null)
            {
                _coreAudio.VolumeChanged -= _coreAudio_VolumeChanged;
                _coreAudio = null;
            }
            if (_dradarelPlayer == null)
                return;

            // Callbacks are removed before Dispose, so the engine keeps no references back to this
            // control. The image source is cleared, and sleep prevention is lifted in case a
            // Playing state had turned it on.
            _dradarelPlayer.StateChanged -= _dradarelPlayer_StateChanged;
            _dradarelPlayer.FileStateChanged -= _dradarelPlayer_FileStateChanged;
            _dradarelPlayer.PlayerTimer -= _dradarelPlayer_PlayerTimer;
            _dradarelPlayer.AutoStop -= _dradarelPlayer_AutoStop;
            _dradarelPlayer.InvalidateRect -= _dradarelPlayer_InvalidateRect;
            _dradarelPlayer.Dispose();
            _dradarelPlayer = null;
            WhiteboardImage.Source = null;
            SetTimer(false);
            SystemSleepManagement.PreventSleep(false);
        }

        /// <summary>
        /// 启动/暂停播放器状态改变定时器
        /// </summary>
        private void SetTimer(bool start)
        {
            if (start)
            {
                _delayTimer.Start();
            }
            else
            {
                _delayTimer.Stop();
            }

            // Both seek timers are stopped whichever way the auto-hide timer is switched, so any
            // pending seek is discarded.
            _seekCancelTimer.Stop();
            _seekDelayTimer.Stop();
        }

        /// <summary>
        /// Auto-hide tick. It hides the toolbars only while playing and with no thumb held, and
        /// reports to DelayTimer whether it hid them.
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
        /// 能否隐藏工具栏
        /// </summary>
        private bool CanHideToolbar()
        {
            // All three flags must be false. For example, a paused player keeps the toolbars up
            // even after the 4 s delay.
            bool can = (!_paused && !_draging && !_dragingVolume);
            return can;
        }

        /// <summary>
        /// Runs 500 ms after the slider set a target. It sends the stored target and starts the 300
        /// ms wait that ends the _seeking window.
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

        /// <summary>
        /// Resumes playback, reopening the course first when it is not open. In preview mode, with
        /// less than 500 ms left, it zeroes the display and plays from 0. For example, Duration
        /// 60,000 ms and MediaTime 59,700 ms leave 300 ms, so playback restarts.
        /// </summary>
        public void ContinuePlay()
        {
            // A failed reopen shows a toast, and execution still continues to the Play call.
            if (!TryOpen())
            {
                ToastMessage("打开课件失败");
            }

            if (!_isPreview)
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
                    _dradarelPlayer.Play(-1);
                }
            }
        }

        /// <summary>
        /// Returns true at once while _opened is set. Otherwise it reopens from what _playInfo
        /// holds: the stored DradarelCourse for local opens, or the stored URL with cache info
        /// rebuilt from _playInfo. The engine reports success with 0.
        /// </summary>
        private bool TryOpen()
        {
            if (_opened)
                return true;

            if (_isLocalCourse)
            {
                return _dradarelPlayer.OpenCourse(_playInfo.Course) == 0;
            }
            else
            {
                DradarelCacheCourseInfo info = new DradarelCacheCourseInfo
                {
                    content_version = _playInfo.ContentVersion,
                    name = _playInfo.Name,
                    guid = _playInfo.Guid,
                    course_id = _playInfo.CourseId,
                    class_id = _playInfo.ClassId
                };
                return _dradarelPlayer.OpenUrl(_playInfo.Url, info) == 0;
            }
        }

        /// <summary>
        /// Only marks the control paused and stops the auto-hide countdown; the engine is not told
        /// to pause here.
        /// </summary>
        public void Pause()
        {
            _paused = true;
            StopAutoHideTimer();
        }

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
            // Only the engine is told to pause. The button swap and _paused follow from its Paused
            // state callback.
            _dradarelPlayer.Pause();
        }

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

        /// <summary>
        /// BufferTime is in milliseconds and becomes whole seconds, shown as the slider's cache
        /// fraction. While buffering, the waiting text shows the percentage below 100 and the
        /// generic hint at 100. For example, BufferingPercent 0.456 shows 45%, and 60,000 ms
        /// buffered of a 240 s course gives a cache value of 0.25.
        /// </summary>
        private void ShowBufferingHint()
        {
            if (_dradarelPlayer == null)
                return;

            int bufferTime = _dradarelPlayer.BufferTime() / 1000;
            if (_dradarelPlayer.State() == DradarelPlayerState.DradarelPlayerBuffering)
            {
                int bufferingPercent = (int)(_dradarelPlayer.BufferingPercent() * 100);
                if (bufferingPercent >= 100)
                {
                    SetWaitingText(SiteConst.BufferingHint);
                }
                else
                {
                    SetWaitingText("已缓存" + bufferingPercent + "%");
                }
            }
            PlayerSlider.CacheValue = _duration > 0 ? (double)bufferTime / _duration : 0;
        }

        /// <summary>
        /// The slider value is a fraction of the course, and the time label follows every change. A
        /// change not caused by a thumb drag stores a millisecond target, sets _seeking and starts
        /// the 500 ms debounce. For example, 0.25 of 200 s gives 50, then 50,000 ms.
        /// </summary>
        private void PlayerSlider_OnValueChange(double value)
        {
            SetPlayTimeText((int)(value * _duration));
            if (!_draging)
            {
                // 拖动到最后1秒不起作用，只能设置该值
                if (_duration > 0)
                {
                    _seekTime = (int)(value * _duration) * 1000;
                    _seeking = true;
                }
                else
                {
                    // With no duration the label returns to 0 and _seekTime keeps its previous
                    // value, which the debounce then sends.
                    SetPlayTimeText(0);
                }
                _seekDelayTimer.Start();
            }
        }

        /// <summary>
        /// _seeking stops timer ticks from moving the thumb during the drag. _draging makes value
        /// changes update only the label and keeps the toolbars visible.
        /// </summary>
        private void PlayerSlider_OnDragThumbStarted()
        {
            _seeking = true;
            _draging = true;
        }

        /// <summary>
        /// On release the target is computed from the final thumb position, as a click computes it,
        /// and the same debounced seek is started.
        /// </summary>
        private void PlayerSlider_OnDragThumbCompleted()
        {
            int time = (int)(PlayerSlider.Value * _duration) * 1000;
            _seekTime = time;

            _seekDelayTimer.Start();
            _draging = false;
        }

        /// <summary>
        /// Hiding the toolbars also hides the volume slider. Showing them leaves that slider hidden
        /// until OnShowPlayerVolume toggles it.
        /// </summary>
        private void ShowToolbar(bool visible)
        {
            UpperToolbar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            DownerToolbar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (!visible)
            {
                PlayerVolume.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Slider changes are sent to CoreAudio when it exists, and each change starts the
        /// auto-hide timer.
        /// </summary>
        private void PlayerVolume_OnValueChange(double value)
        {
            if (_coreAudio != null)
            {
                _coreAudio.SetVolume((float)value);
            }
            _delayTimer.Start();
        }

        /// <summary>
        /// The flag keeps CanHideToolbar false while the volume thumb is held.
        /// </summary>
        private void PlayerVolume_OnDragThumbStarted()
        {
            _dragingVolume = true;
        }

        private void PlayerVolume_OnDragThumbCompleted()
        {
            _dragingVolume = false;
        }

        /// <summary>
        /// Becoming visible runs any pending open request. Becoming hidden drops it.
        /// </summary>
        private void PlayerViewer_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (_openCourseAction != PlayCourseMode.None)
                {
                    OpenCourse();
                }
            }
            else
            {
                _openCourseAction = PlayCourseMode.None;
            }
        }

        /// <summary>
        /// 不同调用方OpenCourse，只起到激发自身的OnIsVisibleChanged事件
        /// 避免同一时间打开多个课件
        /// </summary>
        private void OpenCourse()
        {
            // Background priority queues the open behind layout and rendering work. The mode is
            // read when the action runs, not when it is queued, and is reset to None afterwards,
            // so one request opens once.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                switch (_openCourseAction)
                {
                    case PlayCourseMode.Local:
                        OpenLocalCourse(_playInfo.Course);
                        break;
                    case PlayCourseMode.Url:
                        OpenUrlCourse(_playInfo.CourseId);
                        break;
                    case PlayCourseMode.Cloud:
                        OpenUrlCourseByGuid(_playInfo.Guid);
                        break;
                }
                _openCourseAction = PlayCourseMode.None;
            }));
        }

        /// <summary>
        /// 打开课件
        /// </summary>
        public bool OpenCourse(DradarelClientType userType, CoursePlayInfo info)
        {
            // Clears the previous course's state and disables the player controls before the new
            // info is stored. The file-state callback enables them again.
            ResetPlayerView();
            PlayerVolume.Visibility = Visibility.Collapsed;
            _playInfo = info;
            CourseNameTextBlock.Text = info.Name;
            _userType = userType;

            // Video content is refused. A message box appears, Goback is raised, and false is
            // returned without queuing an open.
            if (_playInfo.ContentType == DradarelCourseContentType.Video)
            {
                MessageBox.Show(Application.Current.MainWindow, "课件内容类型不能为视频");
                OnGoback(_playInfo.CourseId, _isWacthLog);
                return false;
            }

            // Local and Cache play types open the stored DradarelCourse. Resource fetches play
            // info by course id. Every other play type, Cloud included, fetches it by guid.
            if (info.PlayType == PlayType.Local || info.PlayType == PlayType.Cache)
            {
                _openCourseAction = PlayCourseMode.Local;
            }
            else if (info.PlayType == PlayType.Resource)
            {
                _openCourseAction = PlayCourseMode.Url;
            }
            else
            {
                _openCourseAction = PlayCourseMode.Cloud;
            }

            // The open runs here only when Visibility is Visible. Otherwise it waits for
            // IsVisibleChanged.
            if (Visibility == Visibility.Visible)
            {
                OpenCourse();
            }

            return true;
        }

        /// <summary>
        /// 使用外链打开课件
        /// </summary>
        public void OpenCourse(string guid)
        {
            // Builds a Guest cloud request with Dradarel content from the guid alone and passes it
            // through the main OpenCourse.
            ResetPlayerView();
            CourseNameTextBlock.Text = string.Empty;
            PlayerVolume.Visibility = Visibility.Collapsed;
            CoursePlayInfo info = new CoursePlayInfo
            {
                Guid = guid,
                PlayType = PlayType.Cloud,
                ContentType = DradarelCourseContentType.Dradarel
            };
            OpenCourse(DradarelClientType.Guest, info);
        }

        /// <summary>
        /// Sets up audio, marks the course as local for TryOpen, creates the engine if needed and
        /// opens the course directly. A non-zero result enables the controls, shows a toast and
        /// hides the waiting overlay. Success waits for the Opened callback.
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

        private void OpenUrlCourse(int courseId)
        {
            _isLocalCourse = false;
            // Audio is set up only for Dradarel content.
            if (_playInfo.ContentType == DradarelCourseContentType.Dradarel)
            {
                InitCoreAudio();
            }
            // The play-info result is handled in GetCoursePlayInfo_NotifyResult, which leads to
            // PreparePlay.
            PostGetCoursePlayInfoCommand(courseId);
        }

        /// <summary>
        /// Follows the same path as OpenUrlCourse but looks the course up by guid. Both requests
        /// share one result handler.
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

        private void PostNewGetRootUrlListCommand()
        {
            CommandOfGetRootUrlList command = new CommandOfGetRootUrlList();

            command.NotifyResult += GetRootUrlList_NotifyResult;

            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// On failure the user sees the error and Goback is raised. On success the list is cached
        /// in PublicBusiness.RootUrlListModel, so later opens skip this request.
        /// </summary>
        private void GetRootUrlList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                MessageBox.Show(Application.Current.MainWindow, cmd.GetErrorMessage());
                OnGoback(_playInfo.CourseId, _isWacthLog);
            }
            else
            {
                PublicBusiness.RootUrlListModel = (RootUrlListModel)cmd.Model;
                PreparePlay();
            }
        }

        private void PostGetCoursePlayInfoCommand(int courseId)
        {
            CommandOfGetCoursePlayInfo command = new CommandOfGetCoursePlayInfo();
            command.UriParam = courseId;
            command.NotifyResult += GetCoursePlayInfo_NotifyResult;

            BusinessCommandManager.Start(command);
        }

        private void PostGetCoursePlayInfoByGuidCommand(string guid)
        {
            CommandOfGetCoursePlayInfoByGuid command = new CommandOfGetCoursePlayInfoByGuid();
            command.UriParam = guid;
            command.NotifyResult += GetCoursePlayInfo_NotifyResult;

            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// A failed request or a null model ends the open with a message and Goback. Otherwise the
        /// model is kept, and the root URL list is loaded first when it is not cached, because
        /// PreparePlay needs its StreamMediaPlayUrl.
        /// </summary>
        private void GetCoursePlayInfo_NotifyResult(Command cmd)
        {
            HideToast();
            if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                MessageBox.Show(Application.Current.MainWindow, cmd.GetErrorMessage());
                OnGoback(_playInfo.CourseId, _isWacthLog);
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
            // The stream URL is StreamMediaPlayUrl with the course's VideoUrl appended as is, so
            // the two parts must already fit together.
            string url = PublicBusiness.RootUrlListModel.StreamMediaPlayUrl + _coursePlayInfoModel.VideoUrl;
            // Version, name and guid come from the server model, while class and course ids come
            // from _playInfo.
            DradarelCacheCourseInfo info = new DradarelCacheCourseInfo
            {
                content_version = (int)_coursePlayInfoModel.CourseFileVersion,
                name = _coursePlayInfoModel.Name,
                guid = _coursePlayInfoModel.CourseGuid,
                class_id = _playInfo.ClassId,
                course_id = _playInfo.CourseId
            };
            OpenUrl(url, info);
            SetWaitingText("正在打开课件...");
        }

        /// <summary>
        /// 添加学生观看记录
        /// </summary>
        private void PostAddStudentWatchLogCommand(int classId, int courseId)
        {
            // The result is handled by AddWatchLog_NotifyResult, which then opens the stream.
            CommandOfAddWatchLog command = new CommandOfAddWatchLog();
            StudentCourseWatchLogParam info = new StudentCourseWatchLogParam
            {
                ClassId = classId,
                CourseId = courseId,
                StudentId = App.UserConfigInfos().Id
            };
            command.UriParam = info;
            command.NotifyResult += AddWatchLog_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// 添加老师观看记录
        /// </summary>
        private void PostAddTeacherWatchLogCommand(int courseId)
        {
            CommandOfAddCourseAccountWatch command = new CommandOfAddCourseAccountWatch();
            CourseWatchLogParam info = new CourseWatchLogParam
            {
                CourseId = courseId,
                AccountId = App.UserConfigInfos().Id
            };
            command.UriParam = info;
            command.NotifyResult += AddWatchLog_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// Whatever the result, it marks the watch as logged and opens the stream the same way
        /// PreparePlay does.
        /// </summary>
        private void AddWatchLog_NotifyResult(Command cmd)
        {
            _isWacthLog = true;

            string url = PublicBusiness.RootUrlListModel.StreamMediaPlayUrl + _coursePlayInfoModel.VideoUrl;
            DradarelCacheCourseInfo info = new DradarelCacheCourseInfo
            {
                content_version = (int)_coursePlayInfoModel.CourseFileVersion,
                name = _coursePlayInfoModel.Name,
                guid = _coursePlayInfoModel.CourseGuid,
                class_id = _playInfo.ClassId,
                course_id = _playInfo.CourseId
            };
            OpenUrl(url, info);
            SetWaitingText("正在打开课件...");
        }

        private void PostAddWatchRecordCommand(string json)
        {
            // Input to the whole control is blocked until the server answers, so leaving cannot be
            // triggered twice while the record is sent.
            IsHitTestVisible = false;
            CommandOfAddCourseWatchRecord command = new CommandOfAddCourseWatchRecord();
            WatchRecordParams info = new WatchRecordParams
            {
                strRecord = json
            };
            command.DeliveryParam = info;
            command.NotifyResult += AddCourseWatchRecord_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// Restores input and logs a failure. On success it clears the current user's record so the
        /// record is not sent again. Goback is raised in both cases.
        /// </summary>
        private void AddCourseWatchRecord_NotifyResult(Command cmd)
        {
            IsHitTestVisible = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write(string.Format("添加播放记录偏片断失败：{0}", cmd.GetErrorMessage()));
            }
            else
            {
                DradarelPlayRecordManager manager = DradarelPlayRecordManager.Instance();
                DradarelPlayRecord playRecord = manager.CurrentUserPlayRecord();
                playRecord.Clear();
            }
            OnGoback(_playInfo.CourseId, _isWacthLog);
        }

        /// <summary>
        /// Copies URL, version, name and guid into _playInfo before opening, so TryOpen can reopen
        /// the same stream. The return value is not checked; the outcome arrives through
        /// FileStateChanged.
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
        /// CoreAudio is created once and stays subscribed until teardown. Init runs on every open,
        /// and a false result only shows a warning that sound may not play.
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
        void _coreAudio_VolumeChanged(float volume)
        {
            PlayerVolume.Value = volume;
        }

        /// <summary>
        /// Returns the view to a not-yet-opened state. It clears the previous play info and shows
        /// the waiting overlay and toolbars. It shows the play button with _paused true, zeroes
        /// times and slider, resets the user to Guest and disables the controls until a file-state
        /// callback enables them.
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
            _answerListViewModel.Reset();
        }

        private void SelfToastMessage(string message)
        {
            Toaster.Toast(this, message, false, 0, 300, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        private void HideToast()
        {
            Toaster.HideToastViewer();
        }

        /// <summary>
        /// Requests the course's comment summary. TypeCode is 2 for a student and 1 for anyone
        /// else.
        /// </summary>
        private void PostNewGetCourseCommentInfoCommand(int courseId, int classId)
        {
            CommandOfGetCourseCommentInfo command = new CommandOfGetCourseCommentInfo();
            CourseCommentInfoParams info = new CourseCommentInfoParams
            {
                AccountId = App.UserConfigInfos().Id,
                CourseId = courseId,
                ClassId = classId,
                TypeCode = _userType == DradarelClientType.Student ? 2 : 1
            };
            command.DeliveryParam = info;
            command.NotifyResult += GetCourseCommentInfo_NotifyResult;

            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// On success it keeps the summary, shows the comment button unless IsOpen is 0, and
        /// requests the answer list next when the course can have questions. On failure only a
        /// toast appears, and no answer list is requested from here.
        /// </summary>
        private void GetCourseCommentInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                _infoModel = (CourseCommentInfoModel)cmd.Model;
                MakeCommentButton.Visibility = _infoModel.IsOpen == 0 ? Visibility.Collapsed : Visibility.Visible;

                if (_canHasQuestion)
                {
                    PostNewGetAnswerListCommand(_playInfo.ClassId, _playInfo.CourseId);
                }
            }
        }

        /// <summary>
        /// PageIndex 1 with PageSize int.MaxValue requests every question in a single page.
        /// </summary>
        private void PostNewGetAnswerListCommand(int classId, int courseId)
        {
            CommandOfGetAnswerListCountInStudent command = new CommandOfGetAnswerListCountInStudent
            {
                DeliveryParam = new AnswerParams
                {
                    StudentId = App.UserConfigInfos().Id,
                    ClassId = classId,
                    CousreId = courseId,
                    PageIndex = 1,
                    PageSize = int.MaxValue
                }
            };
            command.NotifyResult += Command_NotifyResult;

            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// Loaded, ClassId and CourseId are set before the result is checked. A failed request
        /// therefore still ends the loading state, and the right button then reports no questions
        /// instead of waiting.
        /// </summary>
        private void Command_NotifyResult(Command cmd)
        {
            _answerListViewModel.ClassId = _playInfo.ClassId;
            _answerListViewModel.CourseId = _playInfo.CourseId;
            _answerListViewModel.Loaded = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                PagedList<AnswerListModel> list = (PagedList<AnswerListModel>)cmd.Model;
                IList<AnswerListModel> answerList = list.Items;
                // A null Items list leaves the model loaded but empty, and the button text is
                // unchanged.
                if (answerList == null) return;

                bool canAnswer = true;

                for (int i = 0; i < answerList.Count; i++)
                {
                    AnswerListModel item = answerList[i];
                    TestAnswerInfos info = new TestAnswerInfos
                    {
                        Index = i,
                        RightAnswer = item.RightAnswer,
                        Answer = item.Answer,
                        AnswerId = item.AnswerId,
                        QuestionId = item.Id,
                        AnswerPic = item.AnswerPic ?? string.Empty,
                        QuestionType = (QuestionType)item.QuestionType,
                        QuestionGuid = item.Guid,
                        BigQuestionNo = item.BigQuestionNo,
                        SmallQuestionNo = item.SmallQuestionNo
                    };
                    // An Answer of 0 means not answered. Otherwise Answer is compared with
                    // RightAnswer. For example, RightAnswer 2 with Answer 2 is Right, and with
                    // Answer 3 it is Wrong.
                    if (item.Answer == 0)
                    {
                        info.AnswerResult = AnswerResult.NotAnswered;
                    }
                    else
                    {
                        info.AnswerResult = item.Answer == item.RightAnswer ? AnswerResult.Right : AnswerResult.Wrong;
                    }
                    // A single AnswerId above 0 anywhere in the list turns CanAnswer off for the
                    // whole list, and the right button switches to its viewing label.
                    if (item.AnswerId > 0)
                    {
                        canAnswer = false;
                    }
                    _answerListViewModel.Items.Add(info);
                }
                _answerListViewModel.QuestionCount = answerList.Count;
                _answerListViewModel.CanAnswer = canAnswer;
                ChangedAnswerButtonText(canAnswer);
            }
        }

        private void ChangedAnswerButtonText(bool canAnswer)
        {
            RightButton.Content = canAnswer ? "答题" : "查看";
        }

        /// <summary>
        /// Clears the quiz list, releases the engine, leaves fullscreen and raises Goback. Unlike
        /// the left button, it posts no watch record.
        /// </summary>
        public void Dispose()
        {
            _answerListViewModel.Reset();
            UninitializeDradarelPlayer();
            ExitFullscreen();
            OnGoback(_playInfo.CourseId, _isWacthLog);
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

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

        /// <summary>
        /// Creates the continue-recording dialog once, owned by the main window, and reuses it for
        /// later previews.
        /// </summary>
        private ContinueRecordWindow ContinueRecordWindow()
        {
            if (_continueRecordWindow == null)
            {
                _continueRecordWindow = new ContinueRecordWindow();
                _continueRecordWindow.Owner = Application.Current.MainWindow;
                _continueRecordWindow.Notify += window_Notify;
            }
            return _continueRecordWindow;
        }

        /// <summary>
        /// Cover passes MediaTime in milliseconds, while Continue passes -1. MediaTime is read
        /// before UninitializeDradarelPlayer sets _dradarelPlayer to null.
        /// </summary>
        private void window_Notify(ContinueRecordFlag flag)
        {
            switch (flag)
            {
                // Cancel resumes only if the player was playing before the right button paused it.
                case ContinueRecordFlag.Cancel:
                    if (!_lastPaused)
                    {
                        ContinuePlay();
                    }
                    break;
                case ContinueRecordFlag.Cover:
                    ExitFullscreen();
                    int time = _dradarelPlayer.MediaTime();
                    OnContinueRecord(time);
                    UninitializeDradarelPlayer();
                    break;
                case ContinueRecordFlag.Continue:
                    ExitFullscreen();
                    OnContinueRecord(-1);
                    UninitializeDradarelPlayer();
                    break;
            }
        }

        /// <summary>
        /// A click toggles the toolbars, and a double click toggles fullscreen. While a stylus is
        /// down, the mouse down WPF promotes from it is ignored.
        /// </summary>
        private void Whiteboard_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_stylusDone)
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

        private bool _stylusDone;
        /// <summary>
        /// The stylus down is marked handled and sets _stylusDone. The promoted mouse down is then
        /// skipped, so a single tap toggles the toolbars once, and a double tap toggles fullscreen.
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
        /// Visible toolbars are hidden and the countdown stopped. Hidden ones are shown, and the
        /// countdown restarts only while playing, so a paused player keeps them up.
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

        private void OnFullscreen(object sender, RoutedEventArgs e)
        {
            DoFullscreen();
        }

        /// <summary>
        /// Toggles the main window between fullscreen and windowed. The button style is swapped
        /// first to match the mode being entered.
        /// </summary>
        private void DoFullscreen()
        {
            Window window = Application.Current.MainWindow;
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
        /// Resets the button style and asks the main window to leave fullscreen even when it is not
        /// in fullscreen.
        /// </summary>
        private void ExitFullscreen()
        {
            Window window = Application.Current.MainWindow;
            if (window != null)
            {
                ChangeFullscreenButtonStyle(false);
                window.ExitFullscreen();
            }
        }

        /// <summary>
        /// Both styles are looked up in the main window's resources. FindResource throws when a key
        /// is missing, so the exception is logged and the button keeps its current style.
        /// </summary>
        private void ChangeFullscreenButtonStyle(bool isFullscreen)
        {
            try
            {
                Style style;
                if (isFullscreen)
                {
                    style = Application.Current.MainWindow.FindResource("ExitFullscreenButtonStyle") as Style;
                }
                else
                {
                    style = Application.Current.MainWindow.FindResource("FullscreenButtonStyle") as Style;
                }
                FullscreenButton.Style = style;
            }
            catch (Exception exception)
            {
                LogHelper.WriteException(exception);
            }
        }
        /// <summary>
        /// Toggles the volume slider and starts the auto-hide timer.
        /// </summary>
        private void OnShowPlayerVolume(object sender, RoutedEventArgs e)
        {
            PlayerVolume.Visibility = PlayerVolume.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            _delayTimer.Start();
        }
    }
}
