/*
 * Runs the student's answering screen for one in-class test question. The question is shown
 * through a single view model, and a one-second timer keeps the elapsed time shown.
 * SetInClassStudent must run before SetQuestion, because SetQuestion asks the student object to
 * derive the answer package key. Answers come from an option list, a camera photo, or the
 * whiteboard editor (AnswerMaker), and are sent through the student object as objective or
 * subjective answers. The editor's crop, text, shape and photo requests open helper overlays in
 * the app's view container, and each overlay is removed once it reports back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VeldaRel.Business;
using VeldaRel.Business.ViewModel;
using VeldaRel.Bridger;
using VeldaRel.Common;
using VeldaRel.Model;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.RecordPlay;
using VeldaRel.Pages.Student.MyClass;
using VeldaRel.Pages.Tool;
using VeldaRel.Pages.Whiteboard;
using VeldaRel.PictureLooker;
using VeldaRel.Waiting;

namespace VeldaRel.Pages.ClassTest
{
    public partial class StudentInTestAnswerControl : UserControl
    {
        //处理提交答案请求事件
        public event SubmitQuestionEventHandle SubmitQuestion;
        //处理返回按钮事件
        public event GoBackEventHandle GoBack;

        /// <summary>
        /// Null until SetInClassStudent and again after Reset. Duration refreshes skip it when
        /// null, but SetQuestion and OnSubmit call it directly, so it must be set before them.
        /// </summary>
        private DradarelInClassStudent _inClassStudent;
        private string _activityGuid;
        private DradarelQuestion _question;
        /// <summary>
        /// Subactivity of the question now shown. SetQuestion compares against it to decide whether
        /// to rebuild the view, and DoGoBack clears it so the next SetQuestion always rebuilds.
        /// </summary>
        private string _questionSubactivityGuid;
        /// <summary>
        /// Key from CalcMD5 over activity, subactivity, question guid and user id. It locates an
        /// existing whiteboard directory, configures AnswerMaker and tags photo answers, so all
        /// three stay tied to the same question and user.
        /// </summary>
        private string _answerPackageGuid;

        /// <summary>
        /// One instance bound to both QuestionContent and TestDetailGrid. Between questions it is
        /// reset rather than replaced, so the bindings set in the constructor keep working.
        /// </summary>
        private readonly AnswerItemViewModel _answerItemViewModel = new AnswerItemViewModel();
        /// <summary>
        /// Started only by SetQuestion for an unanswered question, and stopped by Reset,
        /// StopAnswer, DoGoBack and a successful submit.
        /// </summary>
        private readonly DelayTimer _durationTimer = new DelayTimer(1000);

        /// <summary>
        /// Guards the shared app photo viewer so PhotoFinish is subscribed and the viewer added
        /// only once, and removal happens only if it was added.
        /// </summary>
        private bool _showPhoto = false;
        /// <summary>
        /// Chooses where a finished photo goes: true sends it to the whiteboard editor, false makes
        /// it the image answer.
        /// </summary>
        private bool _isWhiteboardPhoto = false;

        /// <summary>
        /// These overlays are created on demand and are null whenever hidden.
        /// </summary>
        private PictureCutter _pictureCutter;
        private TextInserterControl _textInserterControl;
        private ShapeSelectControl _shapeSelectControl;

        public StudentInTestAnswerControl()
        {
            InitializeComponent();

            QuestionContent.DataContext = _answerItemViewModel;

            TestDetailGrid.DataContext = _answerItemViewModel;

            // The tick handler reads elapsed seconds from the student instead of counting ticks,
            // so the display follows the student's clock.
            _durationTimer.TimerTick += _durationTimer_TimerTick;
        }

        /// <summary>
        /// Detaching the photo viewer on unload stops the shared viewer from keeping a handler into
        /// this control.
        /// </summary>
        private void AnswerQuestionControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            HidePhotoViewer();
        }

        private bool _durationTimer_TimerTick()
        {
            if (_inClassStudent != null)
            {
                SetDurationText(_inClassStudent.QuestionPassedTime());
            }
            return false;
        }

        private void SetDurationText(int duration)
        {
            string text = TimeConverter.SecondToMinuteString(duration);
            DurationTextBlock.Text = text;
        }

        /// <summary>
        /// Saves pending whiteboard work and closes overlays, then drops the student, so
        /// SetInClassStudent is needed again before the next SetQuestion.
        /// </summary>
        public void Reset()
        {
            SavePrevData();

            _durationTimer.Stop();

            _inClassStudent = null;
        }

        /// <summary>
        /// Closes every helper overlay, the photo viewer and the picture watcher before deciding
        /// about the whiteboard editor, which is completed with true only if it is open and is then
        /// hidden.
        /// </summary>
        private void SavePrevData()
        {
            HideTextInserterControl();
            HideShapeSelectControl();
            HidePictureCutter();
            HidePhotoViewer();
            PictureWatcher.Visibility = Visibility.Collapsed;

            // 自动保存答案
            if (AnswerMaker.Visibility == Visibility.Visible)
            {
               AnswerMaker.Complete(true);
            }
            AnswerMaker.Visibility = Visibility.Collapsed;
        }

        public void SetInClassStudent(DradarelInClassStudent student, string activityGuid)
        {
            _inClassStudent = student;
            _activityGuid = activityGuid;

            if (_inClassStudent != null)
            {
                SetDurationText(_inClassStudent.QuestionPassedTime());
            }
        }

        /// <summary>
        /// An answer greater than zero means the question already has an answer: the list is locked
        /// and Close replaces Submit. Otherwise the timer starts and Submit is offered. For
        /// example, answer 0 starts the timer and enables the list, while answer 3 on a
        /// single-choice question stores 3 in the view model and disables the list.
        /// </summary>
        public void SetQuestion(DradarelQuestion question, string questionSubactivityGuid, int answer)
        {
            // Duration starts at zero here and is overwritten further down when a student is set.
            this.StateTextBlock.Text = "网络状态：运行中";
            SetDurationText(0);

            // Rebuild only for a new subactivity. A repeat call with the same guid keeps the
            // current selections and editor state, but still recomputes the package key and button
            // states.
            if (string.IsNullOrEmpty(_questionSubactivityGuid) || _questionSubactivityGuid != questionSubactivityGuid)
            {
                SavePrevData();

                _answerItemViewModel.Reset();

                _answerItemViewModel.SetQuestionInfo(question);

                ShowLoadStateLayout(LoadState.Success);
            }
            _questionSubactivityGuid = questionSubactivityGuid;

            // Needs both _inClassStudent and _activityGuid from SetInClassStudent.
            _answerPackageGuid = _inClassStudent.CalcMD5(_activityGuid, questionSubactivityGuid, question.QuestionGuid(), App.UserConfigInfos().Id);

            // Reattaches a whiteboard directory saved earlier under the same key, so earlier
            // drawings reappear.
            DradarelWhiteboardDirectory dir = App.WhiteboardDirectoryManager().Find(_answerPackageGuid);
            if (dir != null)
            {
                _answerItemViewModel.SetWhiteboardDir(dir);
            }

            if (answer > 0)
            {
                SubmitButton.Visibility = Visibility.Collapsed;
                CloseButton.Visibility = Visibility.Visible;
                AnswerListBox.IsEnabled = false;

                _answerItemViewModel.NotSubmitted = false;

                // Only choice and vote types copy the numeric answer into the view model; other
                // types keep what the view model already holds.
                switch (question.Type())
                {
                    case QuestionType.MultipleChoice:
                    case QuestionType.MultipleVote:
                    case QuestionType.SingleChoice:
                    case QuestionType.SingleVote: _answerItemViewModel.Answer = answer; break;
                }
            }
            else
            {
                _durationTimer.Start();
                SubmitButton.Visibility = Visibility.Visible;
                CloseButton.Visibility = Visibility.Collapsed;
                AnswerListBox.IsEnabled = true;

                _answerItemViewModel.NotSubmitted = true;
            }

            if (_inClassStudent != null)
            {
                SetDurationText(_inClassStudent.QuestionPassedTime());
            }

            // Types other than choice and vote leave SelectionMode as the previous question set
            // it.
            if (question.Type() == QuestionType.MultipleChoice || question.Type() == QuestionType.MultipleVote)
            {
                AnswerListBox.SelectionMode = SelectionMode.Multiple;
            }
            else if (question.Type() == QuestionType.SingleChoice || question.Type() == QuestionType.SingleVote)
            {
                AnswerListBox.SelectionMode = SelectionMode.Single;
            }

            // Assigned last; StopAnswer, OnSubmit and OnTryLoadQuestionInfo read it, so
            // SetQuestion must have run before them.
            _question = question;
        }

        /// <summary>
        /// Matches on question guid, so a stop for another question is ignored. It locks input and
        /// stops the timer but leaves NotSubmitted unchanged.
        /// </summary>
        public void StopAnswer(string questionGuid)
        {
            string currentQuestionGuid = _question.QuestionGuid();
            //不是这道题就返回
            if (currentQuestionGuid != questionGuid) return;

            SubmitButton.Visibility = Visibility.Collapsed;
            CloseButton.Visibility = Visibility.Visible;
            AnswerListBox.IsEnabled = false;
            _durationTimer.Stop();
        }

        public void SetStateText(string msg)
        {
            StateTextBlock.Text = msg;
        }

        public void SetSidebarTitle(string title)
        {
        }

        // 取消/返回
        private void OnClose(object sender, RoutedEventArgs e)
        {
            AnswerMaker.Complete(true);
            DoGoBack();
        }

        /// <summary>
        /// The view model is reset and the control collapsed before GoBack is raised. The guids are
        /// cleared afterwards so the same subactivity is treated as new next time.
        /// </summary>
        private void DoGoBack()
        {
            _durationTimer.Stop();

            ((VeldaRel.App)Application.Current).DoResetScrollViewerPos();

            this.Visibility = Visibility.Collapsed;
            _answerItemViewModel.Reset();

            OnGoBack();

            _questionSubactivityGuid = string.Empty;
            _answerPackageGuid = string.Empty;
        }

        //提交答案
        private void OnSubmit(object sender, RoutedEventArgs e)
        {
            // An open whiteboard must be saved first; answering No here returns with the editor
            // still open and nothing submitted.
            if (AnswerMaker.Visibility == Visibility.Visible)
            {
                var msgResult = MessageBox.Show(Application.Current.MainWindow, "您正在使用白板答题，是否保存并提交？", "提示",
                    MessageBoxButton.YesNo);
                if (msgResult != MessageBoxResult.Yes)
                {
                    return;
                }
                AnswerMaker.Complete(true);
            }

            var result = MessageBox.Show(Application.Current.MainWindow, "提交答题后将无法再次修改。\n确定要提交吗？", "提示",
                MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            // This check runs after the editor was completed, and after both prompts, so declining
            // a prompt never shows the toast.
            if (!_answerItemViewModel.CanSubmit())
            {
                Toaster.Toast(this, "请先作答后再提交");
                return;
            }

            _durationTimer.Stop();

            QuestionType type = _answerItemViewModel.QuestionType;

            PutAnswerLoadingWaiting.Visibility = Visibility.Visible;

            // Choice and vote types send the numeric Answer; every other type sends the
            // AnswerPackage built from photo or whiteboard input.
            if (type == QuestionType.SingleChoice || type == QuestionType.MultipleChoice ||
                type == QuestionType.SingleVote || type == QuestionType.MultipleVote)
            {
                _inClassStudent.SubmitObjectiveAnswer(_question, _answerItemViewModel.Answer);
            }
            else
            {
                _inClassStudent.SubmitSubjectiveAnswer(_question, _answerItemViewModel.AnswerPackage);
            }

            // Same locked state that StopAnswer and an already-answered SetQuestion produce.
            SubmitButton.Visibility = Visibility.Collapsed;
            CloseButton.Visibility = Visibility.Visible;
            AnswerListBox.IsEnabled = false;

            PutAnswerLoadingWaiting.Visibility = Visibility.Collapsed;
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message);
        }

        /// <summary>
        /// Only previews whose source is a BitmapImage open the picture watcher; anything else is
        /// ignored.
        /// </summary>
        private void PictureViewer_OnPreview(object sender, RoutedEventArgs e)
        {
            PictureViewer pictureViewer = sender as PictureViewer;
            if (pictureViewer == null) return;

            BitmapImage image = pictureViewer.ImageSource as BitmapImage;
            if (image == null) return;

            OnLookPicture(image);
        }

        #region 提交答案请求

        protected virtual void OnSubmitQuestion(int courseId, int answerCount)
        {
            SubmitQuestionEventHandle handle = SubmitQuestion;
            if (handle != null)
            {
                handle(courseId, answerCount);
            }
        }

        protected virtual void OnGoBack()
        {
            GoBackEventHandle handle = GoBack;
            if (handle != null)
            {
                handle();
            }
        }

        #endregion

        private void ShowQuestionDetailGrid(bool visible)
        {
            QuestionInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A null loading leaves the waiting layout's state as it was and only changes visibility,
        /// which is how Success hides it.
        /// </summary>
        private void ShowQuestionInfoWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                QuestionInfoLoadWaiting.SetLayoutState(loading == true);
            }
            QuestionInfoLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Loading and Failed both hide the question and show the waiting layout, differing only in
        /// the state passed to SetLayoutState.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowQuestionDetailGrid(false);
                    ShowQuestionInfoWaiting(true, true);
                    break;
                case LoadState.Failed:
                    ShowQuestionDetailGrid(false);
                    ShowQuestionInfoWaiting(true, false);
                    break;
                case LoadState.Success:
                    ShowQuestionDetailGrid(true);
                    ShowQuestionInfoWaiting(false);
                    break;
            }
        }

        /// <summary>
        /// Loading and Success are set back to back in one call, with the view model refilled from
        /// _question in between.
        /// </summary>
        private void OnTryLoadQuestionInfo()
        {
            ShowLoadStateLayout(LoadState.Loading);
            _answerItemViewModel.SetQuestionInfo(_question);
            ShowLoadStateLayout(LoadState.Success);
        }

        protected virtual void OnLookPicture(BitmapImage image)
        {
            if (image == null) return;

            PictureWatcher.SetPicture(image);

            ShowPictureWatcher(true);
        }

        private void PictureWatcher_OnGoBack()
        {
            ShowPictureWatcher(false);
        }

        private void ShowPictureWatcher(bool visible)
        {
            PictureWatcher.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The whiteboard is completed with false before the camera opens, and the photo becomes
        /// the image answer rather than going to the editor.
        /// </summary>
        private void OnPhotoAnswer(object sender, RoutedEventArgs e)
        {
            _isWhiteboardPhoto = false;

            AnswerMaker.Complete(false);

            StartPhoto();
        }

        /// <summary>
        /// If Init fails only a message appears; the viewer is not shown and _isWhiteboardPhoto
        /// keeps whatever the caller set.
        /// </summary>
        private void StartPhoto()
        {
            if (App.PhotoViewer().Init())
            {
                ShowPhotoViewer();
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "未找到拍照设备！请确保您的设备能够正常工作。");
            }
        }

        private void ShowPhotoViewer()
        {
            if (_showPhoto) return;

            _showPhoto = true;

            App.PhotoViewer().PhotoFinish += PhotoViewer_PhotoFinish;
            App.ViewContainer().Add(App.PhotoViewer());
        }

        private void HidePhotoViewer()
        {
            if (!_showPhoto) return;

            _showPhoto = false;

            App.PhotoViewer().PhotoFinish -= PhotoViewer_PhotoFinish;
            App.ViewContainer().Remove(App.PhotoViewer());
        }

        /// <summary>
        /// The whiteboard editor receives the result even when ok is false. A direct image answer
        /// is stored only when ok is true and the image is present. The viewer is hidden in every
        /// case.
        /// </summary>
        private void PhotoViewer_PhotoFinish(bool ok, BitmapImage image)
        {
            if (_isWhiteboardPhoto)
            {
                AnswerMaker.whiteboardControl.HandlePhotoResult(ok, image);
            }
            else
            {
                if (ok && image != null)
                {
                    _answerItemViewModel.SetImageAnswer(image, _answerPackageGuid);
                }
            }
            HidePhotoViewer();
        }

        /// <summary>
        /// Returns early if the editor is already open. Config receives the current answer
        /// directory and package key, and on failure the editor stays hidden and a toast is shown.
        /// </summary>
        private void OnWhiteboardAnswer(object sender, RoutedEventArgs e)
        {
            if (AnswerMaker.Visibility == Visibility.Visible) return;

            bool success = AnswerMaker.Config(_answerItemViewModel.AnswerDirectory, _answerPackageGuid);
            if (!success)
            {
                ToastMessage("答题包为null");
                return;
            }

            AnswerMaker.Visibility = Visibility.Visible;
        }

        #region whiteboard

        /// <summary>
        /// A failed whiteboard answer leaves the previously attached directory in place.
        /// </summary>
        private void AnswerMaker_OnWhiteboardAnswer(bool suc, DradarelWhiteboardDirectory dir)
        {
            if (!suc) return;
            _answerItemViewModel.SetWhiteboardDir(dir);
        }

        /// <summary>
        /// The cutter is created or reused first, then given the bitmap; its result goes back to
        /// the whiteboard control.
        /// </summary>
        private void AnswerMaker_OnCropRequest(BitmapImage bitmap)
        {
            ShowPictureCutter();
            _pictureCutter.SetPicture(bitmap);
        }

        private void AnswerMaker_OnPhotoRequest()
        {
            _isWhiteboardPhoto = true;
            StartPhoto();
        }

        /// <summary>
        /// The first flag goes to the inserter and comes back unchanged in TextInsert for
        /// HandleInsertText.
        /// </summary>
        private void AnswerMaker_OnTextInsertRequest(DradarelTextShape shape, bool first)
        {
            ShowTextInserterControl();

            _textInserterControl.Config(shape, first, WhiteboardMode.Answer);
        }

        private void AnswerMaker_OnNotifyShapeSelectVisible(WhiteboardInfo info)
        {
            ShowShapeSelectControl();

            _shapeSelectControl.Show(info, WhiteboardMode.Answer);
        }

        /// <summary>
        /// Reuses an existing cutter, so repeated requests do not add duplicates or subscribe
        /// twice.
        /// </summary>
        private void ShowPictureCutter()
        {
            if (_pictureCutter == null)
            {
                _pictureCutter = new PictureCutter();
                _pictureCutter.CropResult += PictureCutter_OnCropResult;
                App.ViewContainer().Add(_pictureCutter);
            }
        }

        private void PictureCutter_OnCropResult(bool success, BitmapImage image)
        {
            AnswerMaker.whiteboardControl.HandleCropResult(success, image);
            HidePictureCutter();
        }

        /// <summary>
        /// Removes, unsubscribes and nulls the cutter, so the next request builds a new one; a call
        /// with no cutter does nothing.
        /// </summary>
        private void HidePictureCutter()
        {
            if (_pictureCutter != null)
            {
                App.ViewContainer().Remove(_pictureCutter);
                _pictureCutter.CropResult -= PictureCutter_OnCropResult;
                _pictureCutter = null;
            }
        }

        private void ShowTextInserterControl()
        {
            if (_textInserterControl == null)
            {
                _textInserterControl = new TextInserterControl();
                _textInserterControl.TextInsert += TextInserterControl_OnTextInsert;
                App.ViewContainer().Add(_textInserterControl);
            }
        }

        /// <summary>
        /// Cancel is forwarded too, and the inserter closes whether or not text was inserted.
        /// </summary>
        private void TextInserterControl_OnTextInsert(DradarelTextShape shape, BitmapImage image, bool first, bool cancel)
        {
            AnswerMaker.whiteboardControl.HandleInsertText(shape, image, first, cancel);

            HideTextInserterControl();
        }

        private void HideTextInserterControl()
        {
            if (_textInserterControl != null)
            {
                App.ViewContainer().Remove(_textInserterControl);
                _textInserterControl.TextInsert -= TextInserterControl_OnTextInsert;
                _textInserterControl = null;
            }
        }

        private void ShowShapeSelectControl()
        {
            if (_shapeSelectControl == null)
            {
                _shapeSelectControl = new ShapeSelectControl();
                _shapeSelectControl.InsertShape += ShapeSelectControl_OnInsertShape;
                App.ViewContainer().Add(_shapeSelectControl);
            }
        }

        private void HideShapeSelectControl()
        {
            if (_shapeSelectControl != null)
            {
                App.ViewContainer().Remove(_shapeSelectControl);
                _shapeSelectControl.InsertShape -= ShapeSelectControl_OnInsertShape;
                _shapeSelectControl = null;
            }
        }

        /// <summary>
        /// A null shape inserts nothing, but the selector still closes.
        /// </summary>
        private void ShapeSelectControl_OnInsertShape(WhiteboardShape shape)
        {
            if (shape != null)
            {
                AnswerMaker.whiteboardControl.InsertShape(shape);
            }

            HideShapeSelectControl();
        }
      
        #endregion

        /// <summary>
        /// While true, selection changes are not copied into the view model.
        /// </summary>
        private bool _userSetAnswer = false;

        /// <summary>
        /// Single mode passes SelectedItem, which is null once the selection is cleared. Multiple
        /// mode passes a list of the selected SubmitOption items, which is empty when nothing is
        /// selected.
        /// </summary>
        private void AnswerListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_userSetAnswer) return;

            if (AnswerListBox.SelectionMode == SelectionMode.Single)
            {
                SubmitOption option = AnswerListBox.SelectedItem as SubmitOption;
                _answerItemViewModel.SetAnswerBySelectionMode(option);
            }
            else
            {
                var items = AnswerListBox.SelectedItems;
                List<SubmitOption> collection = new List<SubmitOption>();
                if (items != null)
                {
                    collection.AddRange(items.OfType<SubmitOption>());
                }
                _answerItemViewModel.SetAnswerBySelectionMode(collection);
            }
        }
    }
}
