/*
 * Lets the user build a question around a stem image in an AddQuestionViewModel bound to
 * WholeGird: its type, option count, option texts, answers, and an explanation from text, a file,
 * the camera, a whiteboard or a screen capture. A host calls SetQuestionManager first, which
 * resets the view model and creates the question that starting the test fills;
 * SetQuestionStemImage and SetQuestionName supply the stem and the name. Starting the test
 * validates, copies the view model into the question, appends it to the manager and raises
 * AppendScreenCaptureQuestion with its guid. Clear then hides the control, disposes the view model
 * and raises Complete. The cutter, photo viewer and picture watcher are created lazily through
 * ViewManager, then removed with their handlers detached once they report back.
 */
using VeldaRel.Bridger;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Business.Enum;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.Cutter;
using VeldaRel.Component.NewEdit;
using VeldaRel.Component.Photo;
using VeldaRel.Component.PictureLooker;
using VeldaRel.Log;
using VeldaRel.Views.Common.Whiteboard;
using VeldaRel.Views.Container;
using VeldaRel.Views.Student.MyClass;
using VeldaRel.Views.Teacher.MyCourse;
using VeldaRel.Views.Teacher.MyCourse.Question;
using VeldaRel.ViewModel.Question;
using VeldaRel.ViewModel.Total;
using VeldaRel.Views.Common.Notice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace VeldaRel.Views.Common.ClassTest.Common
{
    /// <summary>
    /// ScreenCaptureAddQuestionControl.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenCaptureAddQuestionControl : UserControl
    {
        public ScreenCaptureAddQuestionControl()
        {
            InitializeComponent();
            // The field initializer runs before this constructor, so the single readonly view
            // model already exists when it becomes the data context; later questions reset this
            // same instance.
            WholeGird.DataContext = _questionViewModel;
        }

        public void SetQuestionManager(ref DradarelQuestionManager manager)
        {
            // IsAlreadyHasOptions is set after Reset, so the reset cannot undo it.
            _questionViewModel.Reset();
            _questionViewModel.IsAlreadyHasOptions = true;
            _manager = manager;
            // The question is created here but is only appended to the manager in SaveQuestion,
            // when the test is started.
            _dradarelQuestion = manager.CreateQuestion();
            MultiCheckBox.IsChecked = false;
            // The text is set directly because the slider handler only runs on an actual value
            // change; slider value 2 corresponds to 4 options (2 + 2).
            AlreadyContainOptionCountTextBlock.Text = "4";
            Slider.Value = 2;
        }

        public void SetQuestionStemImage(BitmapImage bitmap)
        {
            SetStemImage(bitmap);
        }

        public void SetQuestionName(string name)
        {
            if (null == _questionViewModel) return;
            _questionViewModel.Name = name;
        }

        #region SaveQuestion

        /// <summary>
        /// The checks run in order, stem first and then answers and options through
        /// HadAnswerAndOption(true), whose failure text comes from ErrorMessge. Only the first
        /// failing check is toasted, and false stops the test from starting.
        /// </summary>
        private bool CanSaveQuestion()
        {
            bool bCan = false;
            string strMsg = string.Empty;

            if (!_questionViewModel.HadStem)
            {
                strMsg = "缺少题干。";
            }
            else if (!_questionViewModel.HadAnswerAndOption(true))
            {
                strMsg = _questionViewModel.ErrorMessge;
            }
            else
            {
                bCan = true;
            }

            if (!bCan)
            {
                ToastMessage(strMsg);
            }
            return bCan;
        }

        private void SaveQuestion()
        {
            // The view model's values are written into the question created in SetQuestionManager,
            // so the manager receives the filled question.
            _questionViewModel.SaveInfoIntoQuestion(_dradarelQuestion);
            _manager.Append(_dradarelQuestion);
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }

        #endregion

        private void RangeBase_OnValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Dividing by 1 and casting truncates the slider value. For example, 3.7 becomes 3 and
            // gives 5 options, and 0 gives 2.
            int nCount = (int)(Slider.Value / 1) + 2;
            AlreadyContainOptionCountTextBlock.Text = Convert.ToString(nCount);
            SetOptions(nCount);
        }

        private void SetOptions(int count)
        {
            _questionViewModel.StemOptionsCount = count;
        }

        private void PictureViewer_OnPreview(object sender, RoutedEventArgs e)
        {
            // Only a PictureViewer whose source is a BitmapImage opens the watcher; any other
            // sender or source is ignored.
            PictureViewer pictureViewer = sender as PictureViewer;
            if (null == pictureViewer) return;
            var bitmapSoruce = pictureViewer.ImageSource as BitmapImage;
            if (null == bitmapSoruce) return;
            ShowPictureWatcher();
            _pictureWatcher.SetPicture(bitmapSoruce);
        }

        

        #region Stem

        /// <summary>
        /// Every caller in this file leaves whiteboard false, so setting a stem image always
        /// switches TitleType to Image.
        /// </summary>
        private void SetStemImage(BitmapImage image, bool whiteboard = false)
        {
            _questionViewModel.StemImage = image;

            if (!whiteboard)
            {
                _questionViewModel.TitleType = TitleType.Image;
            }
        }

        #endregion

        #region Explain

        /// <summary>
        /// The whiteboard handler sets ExplainType to Whiteboard first and passes true, so the
        /// thumbnail is shown without overwriting that type.
        /// </summary>
        private void SetExplainImage(BitmapImage image, bool whiteboard = false)
        {
            _questionViewModel.ExplainImage = image;

            if (!whiteboard)
            {
                _questionViewModel.ExplainType = DradarelQuestionExplainType.Image;
            }
        }

        #endregion

        #region Edit Bar

        private void NewEditBar_OnEdit()
        {
            // Edit mode switches the option list to multi-select and clears any selection left
            // over from single mode.
            ChangeOptionTextListBoxSelectionMode(true);
            ResetOptionTextsSelected();
        }

        private void NewEditBar_OnNew()
        {
            // AddOptionText returns false only when the view model refuses more options;
            // cancelling the input dialog still returns true, so no limit message appears.
            if (!AddOptionText())
            {
                MessageBox.Show(Application.Current.MainWindow, "选项个数已经达到最大上限");
            }
        }

        private void NewEditBar_OnFinish()
        {
            ChangeOptionTextListBoxSelectionMode(false);
        }

        private void NewEditBar_OnDelete()
        {
            // Any answer other than Yes aborts before deleting. After the delete, the list goes
            // back to single selection and the bar is reset.
            if (MessageBoxResult.Yes != MessageBox.Show(Application.Current.MainWindow, "所有选中的选项都会被删除。\n确定要删除吗？", "提示", MessageBoxButton.YesNo)) return;

            DeleteOptionTexts();

            ChangeOptionTextListBoxSelectionMode(false);

            NewEditBar.Reset();
        }

        #endregion

        #region Nouns

        #region OptionText

        private bool AddOptionText()
        {
            if (!_questionViewModel.CanAdd())
            {
                return false;
            }

            var result = TextInputWindow.Show(Application.Current.MainWindow, SiteConst.MaxOptionTextCount, "答案选项", string.Empty, true);
            if (result.Cancel) return true;
            _questionViewModel.AddOneOptionText(result.Content);
            return true;
        }

        private void ResetOptionTextsSelected()
        {
            OptionTextListBox.SelectedIndex = -1;
        }

        private void DeleteOptionTexts()
        {
            var list = OptionTextListBox.SelectedItems;
            // Confirming with nothing selected removes nothing.
            if (null == list || list.Count == 0) return;

            // The selection is copied into a list, so the removal works from a fixed snapshot.
            List<QuestionOption> selectedList = list.Cast<QuestionOption>().ToList();
            _questionViewModel.Remove(selectedList);
        }

        private void OnEditOptionText(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the option to edit. Without one, the text the user enters
            // is added as a new option instead.
            var option = ((Button) sender).Tag as QuestionOption;

            var answerString = string.Empty;
            if (null != option) answerString = option.Text;

            var result = TextInputWindow.Show(Application.Current.MainWindow, SiteConst.MaxOptionTextCount, "答案选项", answerString, true);
            if (result.Cancel) return;

            if (null != option)
            {
                option.Text = result.Content;
            }
            else
            {
                _questionViewModel.AddOneOptionText(result.Content);
            }
        }

        #endregion

        #region Multiple Choice

        private void OnMultipleChoiceChecked(object sender, RoutedEventArgs e)
        {
            // Clearing the selection raises AnswerListBox_OnSelectionChanged, which also empties
            // the view model's answer list. Only choice and vote types switch to their multiple
            // form; other types keep theirs.
            AnswerListBox.SelectedIndex = -1;
            AnswerListBox.SelectionMode = SelectionMode.Multiple;

            if (QuestionType.SingleChoice == _questionViewModel.QuestionType)
            {
                _questionViewModel.QuestionType = QuestionType.MultipleChoice;
            }

            if (QuestionType.SingleVote == _questionViewModel.QuestionType)
            {
                _questionViewModel.QuestionType = QuestionType.MultipleVote;
            }
        }

        private void OnMultipleChoiceUnchecked(object sender, RoutedEventArgs e)
        {
            // This mirrors the checked handler: the answers are cleared, and multiple choice or
            // vote types fall back to their single form.
            AnswerListBox.SelectedIndex = -1;
            AnswerListBox.SelectionMode = SelectionMode.Single;

            if (QuestionType.MultipleChoice == _questionViewModel.QuestionType)
            {
                _questionViewModel.QuestionType = QuestionType.SingleChoice;
            }

            if (QuestionType.MultipleVote == _questionViewModel.QuestionType)
            {
                _questionViewModel.QuestionType = QuestionType.SingleVote;
            }
        }

        /// <summary>
        /// Each change replaces the whole answer list with the current selection; the items here
        /// are OptionViewModel, not the QuestionOption items of the option text list.
        /// </summary>
        private void AnswerListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = AnswerListBox.SelectedItems;
            var selectedList = list.Cast<OptionViewModel>().ToList();

            _questionViewModel.SetAnswerList(selectedList);
        }

        #endregion

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected count feeds the delete count only while the bar is in editing state.
            if (NewEditBar.State == ToolbarState.Editing)
                NewEditBar.WillDeleteCount = OptionTextListBox.SelectedItems.Count;
        }

        private void ChangeOptionTextListBoxSelectionMode(bool multi)
        {
            OptionTextListBox.SelectionMode = (multi ? SelectionMode.Multiple : SelectionMode.Single);
        }
        #endregion

        private void OnCheckedSubjectiveType(object sender, RoutedEventArgs e)
        {
            _questionViewModel.QuestionType = QuestionType.Subjective;
        }

        private void OnCheckedObjectiveType(object sender, RoutedEventArgs e)
        {
            // The single or multiple form is taken from IsMultiple, so the check box state carries
            // across type switches.
            _questionViewModel.QuestionType = _questionViewModel.IsMultiple ? QuestionType.MultipleChoice : QuestionType.SingleChoice;
        }

        private void OnCheckedSurveyType(object sender, RoutedEventArgs e)
        {
            _questionViewModel.QuestionType = QuestionType.Survey;
        }

        private void OnCheckedVoteType(object sender, RoutedEventArgs e)
        {
            _questionViewModel.QuestionType = _questionViewModel.IsMultiple ? QuestionType.MultipleVote : QuestionType.SingleVote;
            // The vote type also clears the answer selection, and the selection handler then
            // empties the answer list.
            AnswerListBox.SelectedIndex = -1;
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        private void Clear()
        {
            ((App)App.Current).DoResetScrollViewerPos();
            this.Visibility = Visibility.Collapsed;

            // Reset runs before Dispose on the same instance, which the next SetQuestionManager
            // reuses; Complete is raised last, after the control is hidden.
            _questionViewModel.Reset();
            _questionViewModel?.Dispose();

            OnComplete();
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            // The event is copied to a local before the null check, so a handler removed in
            // between is not invoked through a null reference.
            CompleteEventHandle handle = Complete;
            if (null != handle) handle();
        }

        #region Start Test

        private void OnStartTest(object sender, RoutedEventArgs e)
        {
            // CanSaveQuestion has already toasted the reason for a failure; nothing is saved and
            // the control stays open.
            if (!CanSaveQuestion()) return;
            // This fills in a default only when no name was given through SetQuestionName, and it
            // must be set before SaveQuestion copies the view model into the question.
            if (string.IsNullOrWhiteSpace(_questionViewModel.Name))
            {
                _questionViewModel.Name = "未命名";
            }
            SaveQuestion();

            // The guid of the question just appended goes to subscribers, and their return value
            // is ignored here.
            var questionGuid = _dradarelQuestion.QuestionGuid();

            OnAppendScreenCaptureQuestion(questionGuid);

            // Clear raises Complete only after subscribers have handled the new question.
            Clear();
        }

        public event AppendScreenCaptureQuestionEventHandle AppendScreenCaptureQuestion;

        protected virtual int OnAppendScreenCaptureQuestion(string guid)
        {
            AppendScreenCaptureQuestionEventHandle handle = AppendScreenCaptureQuestion;
            // Returns the subscriber's result, or 0 when there are none; with several subscribers,
            // only the last one's return value comes back.
            if (null != handle) return handle(guid);
            return 0;
        }

        #endregion

        #region Add Answer/Explain

        private void OnAddExplain(object sender, RoutedEventArgs e)
        {
            AddExplainPop().Show();
        }

        private AddStemPop AddExplainPop()
        {
            // The popup is built once and cached, so its NotifyAddType handler is attached only
            // once.
            if (null != _addExplainPop)
            {
                return _addExplainPop;
            }

            _addExplainPop = new AddStemPop()
            {
                PlacementTarget = AddExplainButton,
                Placement = PlacementMode.Bottom
            };
            _addExplainPop.NotifyAddType += _addExplainPop_NotifyAddType;
            return _addExplainPop;
        }

        private void _addExplainPop_NotifyAddType(AddStemType type)
        {
            switch (type)
            {
                case AddStemType.Text:
                    OnExplainText();
                    break;
                case AddStemType.Picture:
                    OnExplainSelectImage();
                    break;
                case AddStemType.Photo:
                    OnExplainPhoto();
                    break;
                case AddStemType.Whiteboard:
                    OnExplainWhiteboard();
                    break;
                case AddStemType.ScreenCapture:
                    // Both screen capture choices target the explanation, because ScreenCapture
                    // gets isStem false; ScreenCapture2 also minimizes the main window first.
                    OnAnswerScreenCapture();
                    break;
                case AddStemType.ScreenCapture2:
                    OnAnswerScreenCapture(true);
                    break;
            }
        }

        private void OnExplainText()
        {
            var result = TextInputWindow.Show(Application.Current.MainWindow, SiteConst.MaxAnswerTextCount, string.Empty, _questionViewModel.ExplainText, true);
            if (result.Cancel) return;
            // Blank input is ignored only when the explanation is already text, which keeps
            // existing text; from any other type, even a blank string switches the explanation to
            // Text.
            if (_questionViewModel.ExplainType == DradarelQuestionExplainType.Text && string.IsNullOrWhiteSpace(result.Content)) return;

            _questionViewModel.ExplainType = DradarelQuestionExplainType.Text;
            _questionViewModel.ExplainText = result.Content;
        }

        private void OnExplainSelectImage()
        {
            this.InsertPicture();
        }

        private void OnExplainPhoto()
        {
            this.StartPhoto();
        }

        private void OnExplainWhiteboard()
        {
            WhiteboardMaker.Visibility = Visibility.Visible;
            // The whiteboard opens on the current ExplainDir, and its result arrives in
            // WhiteboardMaker_OnWhiteboardQuestionChanged.
            WhiteboardMaker.Config(_questionViewModel.ExplainDir);
        }

        private void OnAnswerScreenCapture(bool hide = false)
        {
            ScreenCapture(false, hide);
        }

        private void ScreenCapture(bool isStem, bool hide = false)
        {
            try
            {
                // The capture result arrives later through the event, so this flag tells the
                // shared handler which image to set.
                _isStemCapture = isStem;
                if (hide)
                {
                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
                }
                // The handler is attached for each capture and detached inside the handler once
                // the result has arrived.
                DradarelScreenCapture.Instance().ScreenCaptureNotify += AddQuestionControl_ScreenCaptureNotify;
                DradarelScreenCapture.Instance().Capture();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void AddQuestionControl_ScreenCaptureNotify(bool suc, BitmapImage bitmap)
        {
            // This restores a main window minimized for ScreenCapture2, whether or not the capture
            // succeeded.
            if (App.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                App.Current.MainWindow.WindowState = WindowState.Normal;
            }

            if (suc)
            {
                // A successful capture is limited to SiteConst.MaxImageSize before it is stored; a
                // failed one leaves both images unchanged.
                BitmapImage image = BitmapImageConvertFunc.LimitTo(bitmap, SiteConst.MaxImageSize);
                if (_isStemCapture)
                {
                    SetStemImage(image);
                }
                else
                {
                    SetExplainImage(image);
                }
            }
            DradarelScreenCapture.Instance().ScreenCaptureNotify -= AddQuestionControl_ScreenCaptureNotify;
        }

        private void OnCropExplain(object sender, RoutedEventArgs e)
        {
            OnCrop(_questionViewModel.ExplainImage);
        }

        private void OnCrop(BitmapImage bitmap)
        {
            // ShowPictureCutter creates the cutter only if none exists; the result returns through
            // PictureCutter_OnCropResult, which removes the cutter again.
            ShowPictureCutter();
            _pictureCutter.SetPicture(bitmap);
        }

        public void HandleCropResult(bool success, BitmapImage image)
        {
            // A failed crop keeps the current explanation image.
            if (!success) return;
            SetExplainImage(image);
        }

        private void ShowPictureCutter()
        {
            if (null == _pictureCutter)
            {
                _pictureCutter = ViewManager.Instance().Add<PictureCutter>();
                _pictureCutter.CropResult += PictureCutter_OnCropResult;
            }
        }

        private void PictureCutter_OnCropResult(bool success, BitmapImage image)
        {
            HandleCropResult(success, image);
            this.HidePictureCutter();
        }

        private void HidePictureCutter()
        {
            if (null != _pictureCutter)
            {
                // The view is removed and the handler detached before the field is cleared, so the
                // next crop creates a fresh cutter.
                ViewManager.Instance().Remove(_pictureCutter);
                _pictureCutter.CropResult -= this.PictureCutter_OnCropResult;
                _pictureCutter = null;
            }
        }

        private void InsertPicture()
        {
            try
            {
                var path = FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
                // An empty path leaves the explanation unchanged.
                if (string.IsNullOrWhiteSpace(path))
                {
                    return;
                }

                // Loading errors land in the catch and are only logged, so the explanation keeps
                // its previous image.
                BitmapImage image = BitmapImageLoader.Create(path, SiteConst.MaxImageSize);
                SetExplainImage(image);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void StartPhoto()
        {
            // Without a video capture device, the user gets a message and no viewer is created.
            if (PhotoViewer.HadVideoCapture())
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
            if (null == _photoViewer)
            {
                _photoViewer = ViewManager.Instance().Add<PhotoViewer>();
                _photoViewer.Init();
                _photoViewer.PhotoFinish += PhotoViewer_PhotoFinish;
            }
        }

        private void HidePhotoViewer()
        {
            if (null != _photoViewer)
            {
                _photoViewer.PhotoFinish -= this.PhotoViewer_PhotoFinish;
                ViewManager.Instance().Remove(_photoViewer);
                _photoViewer = null;
            }
        }

        private void PhotoViewer_PhotoFinish(bool ok, BitmapImage image)
        {
            // Only a successful photo is size-limited and set as the explanation; the viewer is
            // hidden either way.
            if (ok)
            {
                BitmapImage tmpImg = BitmapImageConvertFunc.LimitTo(image, SiteConst.MaxImageSize);
                SetExplainImage(tmpImg);
            }
            HidePhotoViewer();
        }

        private void WhiteboardMaker_OnWhiteboardQuestionChanged(DradarelWhiteboardDirectory dir)
        {
            // The type and directory are stored before the thumbnail loads, so a failed thumbnail
            // still leaves a whiteboard explanation, just with no preview image.
            _questionViewModel.ExplainType = DradarelQuestionExplainType.Whiteboard;
            _questionViewModel.ExplainDir = dir;

            string imagePath = dir.Thumbnail();
            BitmapImage image = BitmapImageLoader.Create(imagePath, SiteConst.MaxImageSize);
            if (null == image)
            {
                ToastMessage("白板缩略图获取失败");
                return;
            }

            // Passing true keeps ExplainType as Whiteboard instead of switching it to Image.
            SetExplainImage(image, true);
        }

        #endregion

        #region Picture Watcher

        private void ShowPictureWatcher()
        {
            // The watcher is created once and reused until its GoBack removes it.
            if (null == _pictureWatcher)
            {
                _pictureWatcher = ViewManager.Instance().Add<PictureWatcher>();
                _pictureWatcher.GoBack += this.PictureWatcher_OnGoBack;
            }
        }

        private void HidePictureWatcher()
        {
            if (null != _pictureWatcher)
            {
                ViewManager.Instance().Remove(_pictureWatcher);
                _pictureWatcher.GoBack -= this.PictureWatcher_OnGoBack;
                _pictureWatcher = null;
            }
        }

        private void PictureWatcher_OnGoBack()
        {
            // Removing the watcher and detaching this handler lets the next preview create a new
            // one.
            this.HidePictureWatcher();
        }

    #endregion

        #region Data

        /// <summary>
        /// One view model serves the control's whole lifetime; it is bound in the constructor and
        /// reset for each question.
        /// </summary>
        private readonly AddQuestionViewModel _questionViewModel = new AddQuestionViewModel();
        /// <summary>
        /// The question being built; it is created in SetQuestionManager and appended when the test
        /// starts.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;
        private DradarelQuestionManager _manager;
        private AddStemPop _addExplainPop;


        /// <summary>
        /// Set by ScreenCapture for each capture and read when the capture result arrives.
        /// </summary>
        private bool _isStemCapture ;
        /// <summary>
        /// These three fields are null while their view is not shown; the Show methods set them and
        /// the Hide methods clear them.
        /// </summary>
        private PictureCutter _pictureCutter;
        private PhotoViewer _photoViewer;
        private PictureWatcher _pictureWatcher;
        #endregion
    }
}
