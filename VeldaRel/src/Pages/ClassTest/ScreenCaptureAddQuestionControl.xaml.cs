/*
 * Collects one question whose stem image comes from a screen capture, then validates it and hands
 * it to a question manager. The shared view model is the data context of the form, so every
 * handler changes the form by setting its properties. SetQuestionManager must run before the
 * question is started, because it supplies the manager and the question object that OnStartTest
 * fills and appends. The explanation can come from text, a picture file, a camera photo, a
 * whiteboard or another screen capture. The cutter, the picture watcher and the photo viewer are
 * each added to App.ViewContainer() when needed and removed when they report back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Control;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Teacher.MyCourse;
using VeldaRel.Pages.Whiteboard;
using System.Linq;
using Application = System.Windows.Application;
using VeldaRel.PictureLooker;
using MessageBox = System.Windows.MessageBox;
using VeldaRel.Photo;
using UserControl = System.Windows.Controls.UserControl;

namespace VeldaRel.Pages.ClassTest
{
    public partial class ScreenCaptureAddQuestionControl : UserControl
    {
        /// <summary>
        /// Created once with the control and cleared with Reset between questions rather than
        /// replaced, so the bindings set up in the constructor stay valid.
        /// </summary>
        private readonly AddQuestionViewModel _questionViewModel = new AddQuestionViewModel();

        /// <summary>
        /// Only SetQuestionManager replaces this; OnStartTest fills and appends whatever object it
        /// holds.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;
        private DradarelQuestionManager _manager;

        private AddStemPop _addExplainPop;
        /// <summary>
        /// The capture result arrives later through an event, so this records whether that result
        /// is meant for the stem or the explanation.
        /// </summary>
        private bool _isStemCapture;

        /// <summary>
        /// Null while no cutter overlay is shown; it is created on demand and set back to null once
        /// its result has been handled.
        /// </summary>
        private PictureCutter _pictureCutter;
        /// <summary>
        /// Guards the shared photo viewer so it is added to the view container and subscribed at
        /// most once at a time.
        /// </summary>
        private bool _showPhoto;
        private PictureWatcher _pictureWatcher;

        public ScreenCaptureAddQuestionControl()
        {
            InitializeComponent();

            // Bindings on WholeGird and its children resolve against the view model from here on.
            WholeGird.DataContext = _questionViewModel;
        }

        /// <summary>
        /// Clears the previous question's data, creates a new question through the manager and puts
        /// the option controls back to their starting state.
        /// </summary>
        public void SetQuestionManager(ref DradarelQuestionManager manager)
        {
            _questionViewModel.Reset();
            _questionViewModel.IsAlreadyHasOptions = true;

            _manager = manager;
            _dradarelQuestion = manager.CreateQuestion(null);

            MultiCheckBox.IsChecked = false;
            AlreadyContainOptionCountTextBlock.Text = "4";
            // The slider handler adds 2 to the slider value, so a value of 2 gives 4 options,
            // matching the text set just above.
            Slider.Value = 2;
        }

        public void SetQuestionStemImage(BitmapImage bitmap)
        {
            SetStemImage(bitmap);
        }

        public void SetQuestionName(string name)
        {
            if (_questionViewModel == null) return;

            _questionViewModel.Name = name;
        }

        public void SetCategory(int stageId, int gradeId, int subjectId, string stageName, string gradeName, string subjectName)
        {
            _questionViewModel.StageId = stageId;
            _questionViewModel.GradeId = gradeId;
            _questionViewModel.SubjectId = subjectId;

            _questionViewModel.StageName = stageName;
            _questionViewModel.GradeName = gradeName;
            _questionViewModel.SubjectName = subjectName;
        }

        /// <summary>
        /// Each time the control opens, the type selection goes back to objective, the scroll
        /// position is reset and the control becomes visible.
        /// </summary>
        public void Show()
        {
            ObjectiveRadioButton.IsChecked = true;

            ((App)Application.Current).DoResetScrollViewerPos();

            Visibility = Visibility.Visible;
        }
        #region 保存数据

        /// <summary>
        /// Checks the stem first and the answer and options second, and only the first failure is
        /// toasted. With a stem but bad options, for example, the view model's ErrorMessge is
        /// shown.
        /// </summary>
        private bool CanSaveQuestion()
        {
            var can = false;
            var message = string.Empty;

            if (!_questionViewModel.HadStem)
            {
                message = "缺少题干。";
            }
            else if (!_questionViewModel.HadAnswerAndOption(true))
            {
                message = _questionViewModel.ErrorMessge;
            }
            else can = true;

            if (!can)
            {
                ToastMessage(message);
            }

            return can;
        }

        /// <summary>
        /// Expects CanSaveQuestion to have passed. It copies the view model into the question
        /// object before the manager receives it.
        /// </summary>
        private void SaveQuestion()
        {
            _questionViewModel.SaveInfoIntoQuestion(_dradarelQuestion, true);

            _manager.Append(_dradarelQuestion);
        }

        #endregion

        #region 有关提示
        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }
        #endregion

        #region 有关滑块
        /// <summary>
        /// The slider value is truncated and then offset by 2, so a value of 0 gives 2 options and
        /// a value of 3.7 gives 5.
        /// </summary>
        private void RangeBase_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var optionCount = (int)Slider.Value + 2;
            AlreadyContainOptionCountTextBlock.Text = Convert.ToString(optionCount);
            SetOptions(optionCount);
        }
        private void SetOptions(int count)
        {
            _questionViewModel.StemOptionsCount = count;
        }
        #endregion

        #region 有关题干
        /// <summary>
        /// Ignores senders that are not a PictureViewer and sources that are not a BitmapImage. The
        /// watcher must exist before SetPicture, which is why it is shown first.
        /// </summary>
        private void PictureViewer_OnPreview(object sender, RoutedEventArgs e)
        {
            var viewer = sender as PictureViewer;
            if (viewer == null) return;

            var bitmap = viewer.ImageSource as BitmapImage;
            if (bitmap == null) return;

            ShowPictureWatcher();
            _pictureWatcher.SetPicture(bitmap);
        }

        /// <summary>
        /// With whiteboard true only the image is stored and the title type is left as it was.
        /// </summary>
        private void SetStemImage(BitmapImage image, bool whiteboard = false)
        {
            _questionViewModel.StemImage = image;

            if (!whiteboard)
            {
                _questionViewModel.TitleType = TitleType.Image;
            }
        }

        /// <summary>
        /// The whiteboard path sets ExplainType to Whiteboard before calling this with true, so the
        /// thumbnail does not turn the type back to Image.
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

        #region 有关选项

        /// <summary>
        /// Entering edit mode switches to multiple selection and clears the selection, so no option
        /// starts out marked for deletion.
        /// </summary>
        private void NewEditBar_OnEdit()
        {
            ChangeOptionTextListBoxSelectionMode(true);
            ResetOptionTextsSelected();
        }

        /// <summary>
        /// AddOptionText returns false only when the view model refuses more options. A cancelled
        /// dialog returns true, so it shows no message.
        /// </summary>
        private void NewEditBar_OnNew()
        {
            if (!AddOptionText())
            {
                MessageBox.Show(Application.Current.MainWindow, "选项个数已经达到最大上限");
            }
        }

        private void NewEditBar_OnFinish()
        {
            ChangeOptionTextListBoxSelectionMode(false);
        }

        /// <summary>
        /// The list goes back to single selection whether or not the deletion was confirmed.
        /// </summary>
        private void NewEditBar_OnDelete()
        {
            if (MessageBox.Show(Application.Current.MainWindow, "所有选中的选项都会被删除。\n" + "确定要删除吗？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                DeleteOptionTexts();
            }
            ChangeOptionTextListBoxSelectionMode(false);
        }

        private bool AddOptionText()
        {
            if (!_questionViewModel.CanAdd()) return false;

            // Opens the text dialog for the new option's text, limited to
            // SiteConst.MaxOptionTextCount characters and starting empty.
            var result = TextInputWindow.Show(Application.Current.MainWindow, SiteConst.MaxOptionTextCount, "答案选项", string.Empty, true, true, true);
            if (result.Cancel) return true;

            _questionViewModel.AddOneOptionText(result.Content);

            return true;
        }

        private void ResetOptionTextsSelected()
        {
            OptionTextListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// The selected items are copied into a list first, so the removal does not run against the
        /// list box's live selection collection.
        /// </summary>
        private void DeleteOptionTexts()
        {
            var selectedItems = OptionTextListBox.SelectedItems;
            if (selectedItems == null || selectedItems.Count == 0) return;

            var willDeleteList = selectedItems.Cast<QuestionOption>().ToList();
            _questionViewModel.Remove(willDeleteList);
        }

        /// <summary>
        /// The clicked button's Tag carries the option. When it holds none, the entered text is
        /// added as a new option instead of editing one.
        /// </summary>
        private void OnEditOptionText(object sender, RoutedEventArgs e)
        {
            var option = ((Button)sender).Tag as QuestionOption;
            var oldContent = string.Empty;
            if (option != null) oldContent = option.Text;

            var result = TextInputWindow.Show(Application.Current.MainWindow, SiteConst.MaxOptionTextCount, "答案选项", oldContent, true, true, true);
            if (result.Cancel) return;

            if (option != null)
            {
                option.Text = result.Content;
            }
            else
            {
                _questionViewModel.AddOneOptionText(result.Content);
            }
        }

        /// <summary>
        /// The answer selection is cleared, because it could otherwise keep answers chosen in the
        /// old selection mode. Choice and vote types each switch to their multiple form, and other
        /// types are left unchanged.
        /// </summary>
        private void OnMultipleChoiceChecked(object sender, RoutedEventArgs e)
        {
            AnswerListBox.SelectedIndex = -1;
            AnswerListBox.SelectionMode = System.Windows.Controls.SelectionMode.Multiple;

            if (_questionViewModel.QuestionType == QuestionType.SingleChoice)
            {
                _questionViewModel.QuestionType = QuestionType.MultipleChoice;
            }
            else if (_questionViewModel.QuestionType == QuestionType.SingleVote)
            {
                _questionViewModel.QuestionType = QuestionType.MultipleVote;
            }
        }

        /// <summary>
        /// This mirrors the checked handler. Clearing the selection matters most here, since
        /// several selected answers cannot remain in single mode.
        /// </summary>
        private void OnMultipleChoiceUnchecked(object sender, RoutedEventArgs e)
        {
            AnswerListBox.SelectedIndex = -1;
            AnswerListBox.SelectionMode = System.Windows.Controls.SelectionMode.Single;

            if (_questionViewModel.QuestionType == QuestionType.MultipleChoice)
            {
                _questionViewModel.QuestionType = QuestionType.SingleChoice;
            }
            else if (_questionViewModel.QuestionType == QuestionType.MultipleVote)
            {
                _questionViewModel.QuestionType = QuestionType.SingleVote;
            }
        }

        /// <summary>
        /// Each change passes the whole current selection to the view model rather than only the
        /// added or removed items.
        /// </summary>
        private void AnswerListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItems = AnswerListBox.SelectedItems;
            var selectedOptions = selectedItems.Cast<OptionViewModel>().ToList();
            _questionViewModel.SetAnswerList(selectedOptions);
        }

        /// <summary>
        /// The delete count on the toolbar is kept up to date only while it is in the editing
        /// state.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NewEditBar.State == NewEditBar.ToolbarState.Editing) NewEditBar.WillDeleteCount = OptionTextListBox.SelectedItems.Count;
        }

        private void ChangeOptionTextListBoxSelectionMode(bool multi)
        {
            OptionTextListBox.SelectionMode = multi ? System.Windows.Controls.SelectionMode.Multiple : System.Windows.Controls.SelectionMode.Single;
        }
        #endregion

        #region 有关题型选择

        private void OnCheckedSubjectiveType(object sender, RoutedEventArgs e)
        {
            _questionViewModel.QuestionType = QuestionType.Subjective;
        }

        /// <summary>
        /// The view model's IsMultiple decides between single and multiple choice, so the checkbox
        /// state carries over when the type is switched back.
        /// </summary>
        private void OnCheckedObjectiveType(object sender, RoutedEventArgs e)
        {
            _questionViewModel.QuestionType = _questionViewModel.IsMultiple ? QuestionType.MultipleChoice : QuestionType.SingleChoice;
        }

        private void OnCheckedSurveyType(object sender, RoutedEventArgs e)
        {
            _questionViewModel.QuestionType = QuestionType.Survey;
        }

        /// <summary>
        /// Like the objective case, this picks single or multiple from IsMultiple. It also clears
        /// the answer selection.
        /// </summary>
        private void OnCheckedVoteType(object sender, RoutedEventArgs e)
        {
            _questionViewModel.QuestionType = _questionViewModel.IsMultiple ? QuestionType.MultipleVote : QuestionType.SingleVote;
            AnswerListBox.SelectedIndex = -1;
        }
        #endregion

        #region ************
        /// <summary>
        /// Raised by Clear, so listeners hear both when the user goes back and when a question has
        /// been started.
        /// </summary>
        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            var handle = Complete;
            if (handle != null) handle();
        }
        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// The control is collapsed and its view model reset before Complete is raised, so
        /// listeners find it already cleared.
        /// </summary>
        private void Clear()
        {
            ((App)Application.Current).DoResetScrollViewerPos();

            Visibility = Visibility.Collapsed;

            _questionViewModel.Reset();

            OnComplete();
        }

        /// <summary>
        /// Nothing happens when validation fails. Otherwise the question is saved, its guid is
        /// passed to AppendScreenCaptureQuestion and the control is cleared, which raises Complete.
        /// </summary>
        private void OnStartTest(object sender, RoutedEventArgs e)
        {
            if (!CanSaveQuestion()) return;

            // A default is filled in only when no name was given through SetQuestionName.
            if (string.IsNullOrWhiteSpace(_questionViewModel.Name))
            {
                _questionViewModel.Name = "未命名";
            }

            SaveQuestion();

            // The event's return value is not used here.
            var guid = _dradarelQuestion.QuestionGuid();
            OnAppendScreenCaptureQuestion(guid);

            Clear();
        }
        #endregion

        #region define
        public event AppendScreenCaptureQuestionEventHandle AppendScreenCaptureQuestion;


        /// <summary>
        /// Returns 0 when there is no subscriber. With several subscribers, C# returns only the
        /// last handler's result.
        /// </summary>
        protected virtual int OnAppendScreenCaptureQuestion(string guid)
        {
            var handle = AppendScreenCaptureQuestion;
            if (handle != null) return handle(guid);
            return 0;
        }

        #endregion

        #region 照片

        private void OnAddExplain(object sender, RoutedEventArgs e)
        {
            AddExplainPop().Show();
        }

        /// <summary>
        /// The popup is built once, placed below AddExplainButton and subscribed once, and later
        /// calls reuse it.
        /// </summary>
        private AddStemPop AddExplainPop()
        {
            if (_addExplainPop != null)
            {
                return _addExplainPop;
            }

            _addExplainPop = new AddStemPop { PlacementTarget = AddExplainButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
            _addExplainPop.NotifyAddType += _addExplainPop_NotifyAddType;
            return _addExplainPop;
        }

        /// <summary>
        /// Every choice in this popup sets the explanation. ScreenCapture2 is the same capture but
        /// minimizes the main window first.
        /// </summary>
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
                    OnAnswerScreenCapture();
                    break;
                case AddStemType.ScreenCapture2:
                    OnAnswerScreenCapture(true);
                    break;
            }
        }

        /// <summary>
        /// While ExplainType is still Auto, blank text changes nothing. Once another type is set,
        /// even blank text switches the explanation to Text.
        /// </summary>
        private void OnExplainText()
        {
            var result = TextInputWindow.Show(Application.Current.MainWindow, SiteConst.MaxAnswerTextCount, string.Empty, _questionViewModel.ExplainText, true, true, true);
            if (result.Cancel) return;
            if (_questionViewModel.ExplainType == DradarelQuestionExplainType.Auto && string.IsNullOrWhiteSpace(result.Content)) return;

            _questionViewModel.ExplainType = DradarelQuestionExplainType.Text;
            _questionViewModel.ExplainText = result.Content;
        }

        private void OnExplainSelectImage()
        {
            InsertPicture(2);
        }

        private void OnExplainPhoto()
        {
            StartPhoto();
        }

        /// <summary>
        /// The maker gets the current ExplainDir, and its result comes back through
        /// WhiteboardMaker_OnWhiteboardQuestionChanged.
        /// </summary>
        private void OnExplainWhiteboard()
        {
            WhiteboardMaker.Visibility = Visibility.Visible;
            WhiteboardMaker.Config(_questionViewModel.ExplainDir);
        }

        private void OnAnswerScreenCapture(bool hide = false)
        {
            ScreenCapture(false, hide);
        }

        /// <summary>
        /// The handler is subscribed before Capture runs, so a result raised during the call still
        /// reaches it. Exceptions are logged and leave the current images as they were.
        /// </summary>
        private void ScreenCapture(bool isStem, bool hide = false)
        {
            try
            {
                _isStemCapture = isStem;

                if (hide)
                {
                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
                }

                App.ScreenCapture().ScreenCaptureNotify += AddQuestionControl_ScreenCaptureNotify;
                App.ScreenCapture().Capture();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// The main window is restored whether or not the capture succeeded. The handler then
        /// unsubscribes, so each capture's result is handled once by this control.
        /// </summary>
        private void AddQuestionControl_ScreenCaptureNotify(bool suc, BitmapImage bitmap)
        {
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }

            if (suc)
            {
                if (_isStemCapture)
                {
                    SetStemImage(bitmap);
                }
                else
                {
                    SetExplainImage(bitmap);
                }
            }
            App.ScreenCapture().ScreenCaptureNotify -= AddQuestionControl_ScreenCaptureNotify;
        }

        private void OnCropExplain(object sender, RoutedEventArgs e)
        {
            OnCrop(_questionViewModel.ExplainImage);
        }

        /// <summary>
        /// The cutter's result comes back through PictureCutter_OnCropResult, which applies it to
        /// the explanation image and removes the cutter.
        /// </summary>
        private void OnCrop(BitmapImage bitmap)
        {
            ShowPictureCutter();
            _pictureCutter.SetPicture(bitmap);
        }

        /// <summary>
        /// A failed crop leaves the current explanation image unchanged.
        /// </summary>
        public void HandleCropResult(bool success, BitmapImage image)
        {
            if (!success) return;
            SetExplainImage(image);
        }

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
            HandleCropResult(success, image);
            HidePictureCutter();
        }

        /// <summary>
        /// Setting the field back to null makes the next crop build a fresh cutter and subscribe it
        /// again.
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
        /// <summary>
        /// An empty or blank path means the dialog was cancelled. Load errors are logged and leave
        /// the explanation image as it was.
        /// </summary>
        private void InsertPicture(int insetPicType)
        {
            try
            {
                var path = FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
                if (string.IsNullOrWhiteSpace(path))
                {
                    return;
                }

                var b = BitmapLoader.Create(path, UriKind.Absolute);

                SetExplainImage(b);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// When Init returns false, only a message is shown and the viewer is not added.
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

        /// <summary>
        /// The flag stops the shared viewer from being added twice and its PhotoFinish handler from
        /// stacking. HidePhotoViewer undoes both.
        /// </summary>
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
        /// The viewer is hidden whether or not a photo was taken. Only a successful photo replaces
        /// the explanation image.
        /// </summary>
        private void PhotoViewer_PhotoFinish(bool ok, BitmapImage image)
        {
            if (ok)
            {
                SetExplainImage(image);
            }
            HidePhotoViewer();
        }
        #endregion

        #region 白板
        /// <summary>
        /// The type and directory are stored before the thumbnail is loaded. If loading fails, they
        /// remain set to the whiteboard but the explanation image is not updated.
        /// </summary>
        private void WhiteboardMaker_OnWhiteboardQuestionChanged(DradarelWhiteboardDirectory dir)
        {
            _questionViewModel.ExplainType = DradarelQuestionExplainType.Whiteboard;

            _questionViewModel.ExplainDir = dir;

            var thumbnail = dir.Thumbnail();
            var b = BitmapLoader.CreateNoPosition(thumbnail, UriKind.Absolute);
            if (b == null)
            {
                ToastMessage("白板缩略图获取失败");
                return;
            }

            SetExplainImage(b, true);
        }
        #endregion

        #region 看图
        /// <summary>
        /// Created on first preview and added to the view container. It stays until its GoBack
        /// event removes it and sets the field back to null.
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

        private void HidePictureWatcher()
        {
            if (_pictureWatcher != null)
            {
                App.ViewContainer().Remove(_pictureWatcher);

                _pictureWatcher.GoBack -= PictureWatcher_OnGoBack;
                _pictureWatcher = null;
            }
        }

        private void PictureWatcher_OnGoBack()
        {
            HidePictureWatcher();
        }
        #endregion
    }
}
