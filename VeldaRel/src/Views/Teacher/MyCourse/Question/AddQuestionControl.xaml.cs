/*
 * Lets a teacher build one question (stem, answer options, answer and explanation) and save it
 * either into a course question set or through a question manager for the library or key-point
 * flows. A caller first calls one of the Set methods, which creates the empty question and picks
 * the save target, then may call SetCategory, then Show. Each part can be filled from text input,
 * a picture file, a camera photo, a whiteboard or a screen capture. The photo, whiteboard, capture
 * and crop results arrive later through handlers, which read a stored target field to know which
 * part the image belongs to. OK validates, asks for category and name, saves, and raises
 * AppendQuestion and then Complete; Cancel only raises Complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Business.Enum;
using VeldaRel.Common;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Other;
using VeldaRel.Component;
using VeldaRel.Component.Cutter;
using VeldaRel.Component.PictureLooker;
using VeldaRel.Component.Photo;
using VeldaRel.Log;
using VeldaRel.ViewModel.Question;
using VeldaRel.ViewModel.Total;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Common.Whiteboard;
using VeldaRel.Views.Container;
using VeldaRel.Views.Student.MyClass;

namespace VeldaRel.Views.Teacher.MyCourse.Question
{
    /// <summary>
    /// AddQuestionControl.xaml 的交互逻辑
    /// </summary>
    public partial class AddQuestionControl : UserControl
    {
        /// <summary>
        /// Set as the data context of the whole question grid in the constructor. Every input path
        /// writes into it, and SaveQuestion copies it into the question object. Each Set method and
        /// Goback reset it, and Goback also disposes it.
        /// </summary>
        private readonly AddQuestionViewModel _questionViewModel = new AddQuestionViewModel();

        // 问题构造类型：白板
        private QuestionBulidType _whiteboardType;

        // 问题构造类型：拍照
        private QuestionBulidType _photoType;

        // 问题构造类型：截屏
        private QuestionBulidType _captureType;

        // 问题构造类型：裁剪
        private QuestionBulidType _cropType;

        // 添加问题类型
        private AddQuestionType _type = AddQuestionType.Course;

        // 课程库大问题
        private DradarelQuestions _dradarelQuestions;

        // 课程库小问题
        private DradarelQuestion _dradarelQuestion;

        // 公共库问题录入管理器
        private DradarelQuestionManager _manager;

        // 题干下拉菜单
        private AddStemPop _addStemPop;

        // 答案下拉菜单
        private AddStemPop _addAnswerPop;
                
        // 照片编辑
        private PhotoViewer _photoViewer;

        // 图片预览
        private PictureWatcher _pictureWatcher;

        // 图片裁剪
        private PictureCutter _pictureCutter;

        // 解析下拉菜单
        private AddStemPop _addExplainPop;

        public AddQuestionControl()
        {
            InitializeComponent();

            WholeQuestionGrid.DataContext = _questionViewModel;
        }

        /// <summary>
        /// Prepares a question for a course set: clears the view model, creates a new question from
        /// the given set and resets the option controls. The set is kept so SaveQuestion can append
        /// to it and then persist it. The label is set directly because assigning a slider value
        /// equal to the current one raises no ValueChanged event, so RangeBase_OnValueChanged would
        /// not refresh it; slider value 2 maps to the 4 shown.
        /// </summary>
        public void SetQuestions(ref DradarelQuestions dradarelQuestions)
        {
            _questionViewModel.Reset();
            _type = AddQuestionType.Course;
            _dradarelQuestions = dradarelQuestions;
            _dradarelQuestion = _dradarelQuestions.CreateQuestion();
            MultiCheckBox.IsChecked = false;
            AlreadyContainOptionCountTextBlock.Text = "4";
            Slider.Value = 2;
            CropStemButton.IsEnabled = false;
            CropAnswerButton.IsEnabled = false;
        }

        /// <summary>
        /// Prepares the library flow. The manager creates the question with a null argument, and
        /// saving goes through the manager's Append alone, with no separate save call. All three
        /// crop buttons start disabled because no image exists yet.
        /// </summary>
        public void SetQuestionManager(ref DradarelQuestionManager manager)
        {
            _questionViewModel.Reset();
            _type = AddQuestionType.Library;
            // With _dradarelQuestions null and the type not Course, SaveQuestion takes the _manager
            // path.
            _dradarelQuestions = null;
            _manager = manager;
            _dradarelQuestion = manager.CreateQuestion(null);
            MultiCheckBox.IsChecked = false;
            AlreadyContainOptionCountTextBlock.Text = "4";
            Slider.Value = 2;
            CropStemButton.IsEnabled = false;
            CropAnswerButton.IsEnabled = false;
            CropExplainButton.IsEnabled = false;
        }

        /// <summary>
        /// Same preparation as SetQuestionManager but with type KeyPot. SaveQuestion treats every
        /// non-Course type alike, so a KeyPot question is also saved through _manager.
        /// </summary>
        public void SetKeyPotQuestionManager(ref DradarelQuestionManager manager)
        {
            _questionViewModel.Reset();
            _type = AddQuestionType.KeyPot;
            _dradarelQuestions = null;
            _manager = manager;
            _dradarelQuestion = manager.CreateQuestion(null);
            MultiCheckBox.IsChecked = false;
            AlreadyContainOptionCountTextBlock.Text = "4";
            Slider.Value = 2;
            CropStemButton.IsEnabled = false;
            CropAnswerButton.IsEnabled = false;
            CropExplainButton.IsEnabled = false;
        }

        /// <summary>
        /// Stores only the preset stage, grade and subject on the view model. OnOk passes them to
        /// the metadata window as starting values and then overwrites them with what the user
        /// confirms.
        /// </summary>
        public void SetCategory(int stageId, int gradeId, int subjectId, string stageName, string gradeName,
            string subjectName)
        {
            _questionViewModel.StageId = stageId;
            _questionViewModel.GradeId = gradeId;
            _questionViewModel.SubjectId = subjectId;
            _questionViewModel.StageName = stageName;
            _questionViewModel.GradeName = gradeName;
            _questionViewModel.SubjectName = subjectName;
        }

        /// <summary>
        /// Changes only the scroll position and visibility and does not reset the question, so one
        /// of the Set methods must run before this for a fresh question.
        /// </summary>
        public void Show()
        {
            ((App)Application.Current).DoResetScrollViewerPos();
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Validation runs first, so the metadata window opens only for a question that has a stem
        /// and passes the answer and option check. A cancelled window leaves all edits in place.
        /// After confirmation the window's category fields and name overwrite the view model before
        /// saving. The control closes only if the save succeeded; on failure SaveQuestion has
        /// already shown a toast and the user can press OK again.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (!CanSaveQuestion())
                return;

            // 弹框，选择问题分类，或者编辑问题名称
            var categoryResult = QuestionMetadataWindow.Show(Application.Current.MainWindow
                , _questionViewModel.StageId
                , _questionViewModel.StageName
                , _questionViewModel.GradeId
                , _questionViewModel.GradeName
                , _questionViewModel.SubjectId
                , _questionViewModel.SubjectName
                , _questionViewModel.Name
                , UserConfigInfos.Instance().Logined);

            // Cancel
            if (!categoryResult.Suc)
                return;

            // 保存
            _questionViewModel.StageId = categoryResult.StageId;
            _questionViewModel.GradeId = categoryResult.GradeId;
            _questionViewModel.SubjectId = categoryResult.SubjectId;
            _questionViewModel.StageName = categoryResult.StageName;
            _questionViewModel.GradeName = categoryResult.GradeName;
            _questionViewModel.SubjectName = categoryResult.SubjectName;
            _questionViewModel.Name = categoryResult.Name;

            var result = SaveQuestion();
            if (result)
                Goback();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Goback();
        }

        /// <summary>
        /// Shared exit for OK and Cancel. The view model is reset and the photo viewer is removed
        /// from the view manager before the view model is disposed. Complete is raised last, so
        /// listeners see the control already cleared.
        /// </summary>
        private void Goback()
        {
            ((App)Application.Current).DoResetScrollViewerPos();            
            _questionViewModel.Reset();
            HidePhotoViewer();
            _questionViewModel?.Dispose();
            OnComplete();
        }

        /// <summary>
        /// Returns true only when the view model reports a stem and passes its answer and option
        /// check. Checks run in order and the first failure supplies the toast text, so a missing
        /// stem is reported before any option problem.
        /// </summary>
        private bool CanSaveQuestion()
        {
            var can = false;
            var error = string.Empty;

            // 截屏不会记录doc历史线条，这里客户端做保护：如果为空，不能提问。
            if (!_questionViewModel.HadStem)
            {
                error = "缺少题干。";
            }
                // 答案选项是否达标
            else if (!_questionViewModel.HadAnswerAndOption(false))
            {
                error = _questionViewModel.ErrorMessge;
            }
            else
            {
                can = true;
            }

            if (!can)
            {
                ToastMessage(error);
            }
            return can;
        }

        /// <summary>
        /// Copies the view model into the question object, then saves according to _type. The
        /// Course path appends to the set and persists it. Every other type appends through the
        /// manager, and a return of 0 counts as success. On success AppendQuestion is raised with
        /// the question; any non-zero result shows a toast and returns false, which keeps the
        /// control open.
        /// </summary>
        private bool SaveQuestion()
        {
            // 从ViewModel中保存问题到wktQuestion
            _questionViewModel.SaveInfoIntoQuestion(_dradarelQuestion, false);

            if (_type == AddQuestionType.Course)
            {
                // Because && stops at a non-zero Append, a failed append never reaches
                // SaveQuestions. For example, Append returning 1 shows the failure toast without
                // saving the set. Both calls must return 0 for success.
                if (_dradarelQuestions.Append(_dradarelQuestion) == 0 && _dradarelQuestions.SaveQuestions() == 0)
                {
                    OnAppendQuestion(_dradarelQuestion);
                    return true;
                }
                ToastMessage("出题失败。");
                return false;
            }
            
            // 课程库小问题，直接写入数据库
            if (_manager.Append(_dradarelQuestion) == 0)
            {
                OnAppendQuestion(_dradarelQuestion);
                return true;
            }
            ToastMessage("出题失败。");
            return false;
        }

        /// <summary>
        /// Raised only after a successful save, carrying the saved question. It always comes before
        /// Complete, because OnOk calls Goback only after SaveQuestion returns true.
        /// </summary>
        public event AppendQuestionEventHandle AppendQuestion;

        protected virtual void OnAppendQuestion(DradarelQuestion wktquestion)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot turn the invocation into a null call.
            var handle = AppendQuestion;
            handle?.Invoke(wktquestion);
        }

        /// <summary>
        /// Raised from Goback on Cancel and on OK after a successful save. It is the only signal
        /// this control raises that editing has ended.
        /// </summary>
        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            var handle = Complete;
            handle?.Invoke();
        }

        // 提示
        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }

        // 添加题干；点击添加题干按钮之后
        private AddStemPop AddStemPop()
        {
            // The popup is built on first use and reused, anchored below the add-stem button. Its
            // handler is attached only when the popup is created, so repeated clicks never attach
            // it twice.
            if (_addStemPop != null)
                return _addStemPop;

            _addStemPop = new AddStemPop {PlacementTarget = AddStemButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
            _addStemPop.NotifyAddType += _addStemPop_NotifyAddType;
            return _addStemPop;
        }

        /// <summary>
        /// Maps the popup choice to a stem input path. The two capture choices differ only in the
        /// hide flag: ScreenCapture2 minimizes the main window before capturing. An unlisted value
        /// does nothing.
        /// </summary>
        private void _addStemPop_NotifyAddType(AddStemType type)
        {
            switch (type)
            {
                case AddStemType.Text:
                    OnStemText();
                    break;
                case AddStemType.Picture:
                    OnStemSelectImage();
                    break;
                case AddStemType.Photo:
                    OnStemPhoto();
                    break;
                case AddStemType.Whiteboard:
                    OnStemWhiteboard();
                    break;
                case AddStemType.ScreenCapture:
                    OnStemScreenCapture(false);
                    break;
                case AddStemType.ScreenCapture2:
                    OnStemScreenCapture(true);
                    break;
            }
        }

        // 显示题干添加菜单
        private void OnAddStem(object sender, RoutedEventArgs e)
        {
            AddStemPop().Show();
        }

        // 裁剪题干图片
        private void OnCropStem(object sender, RoutedEventArgs e)
        {
            OnCrop(_questionViewModel.StemImage, QuestionBulidType.Stem);
        }

        // 题干：输入文字
        private void OnStemText()
        {
            // Opens the text window prefilled with the current stem text, so editing starts from
            // it. SiteConst.MaxStemCount is passed as the limit.
            TextInputResult result = TextInputWindow.Show(Application.Current.MainWindow,
                SiteConst.MaxStemCount,
                string.Empty,
                _questionViewModel.StemText, true, true, true);

            if (result.Cancel) return;

            // 如果题型是文本，文本内容为空，什么也不做
            if (_questionViewModel.TitleType == TitleType.Text && string.IsNullOrWhiteSpace(result.Content))
                return;

            // A blank result is ignored only while the stem is already text. From another type,
            // for example an image stem, a blank result still switches the stem to text with that
            // blank content. The crop button is disabled because a text stem has no image.
            _questionViewModel.TitleType = TitleType.Text;
            _questionViewModel.StemText = result.Content;
            CropStemButton.IsEnabled = false;
        }

        // 题干：插入图片
        private void OnStemSelectImage()
        {
            InsertPicture(QuestionBulidType.Stem);
        }

        /// <summary>
        /// Shared by stem, answer and explanation. An empty path from the dialog means no file was
        /// chosen, and nothing changes. The file is loaded with SiteConst.MaxImageSize as the size
        /// argument and routed by SetBitmapImage. Any exception from the dialog or the loader is
        /// only logged, so the user sees no message and the part keeps its previous content.
        /// </summary>
        private void InsertPicture(QuestionBulidType insetPicType)
        {
            try
            {
                // 允许jpg,bmp,png
                var picFile = FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
                if (string.IsNullOrWhiteSpace(picFile))
                {
                    return;
                }

                var picture = BitmapImageLoader.Create(picFile, SiteConst.MaxImageSize);

                SetBitmapImage(picture, insetPicType);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        // 题干：拍照
        private void OnStemPhoto()
        {
            StartPhoto(QuestionBulidType.Stem);
        }

        /// <summary>
        /// The target is stored in _photoType before the viewer opens, because the photo arrives
        /// later in PhotoViewer_PhotoFinish, which reads that field. Without a capture device no
        /// viewer is created, and a message box is shown instead.
        /// </summary>
        private void StartPhoto(QuestionBulidType photoType)
        {
            // 有拍照设备
            if (PhotoViewer.HadVideoCapture())
            {
                // 1. 展示拍照界面
                _photoType = photoType;
                ShowPhotoViewer();
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "未找到拍照设备！请确保您的设备能够正常工作。");
            }
        }

        // 题干：白板
        private void OnStemWhiteboard()
        {
            // 显示白板弹框
            _whiteboardType = QuestionBulidType.Stem;
            // _whiteboardType is set before the whiteboard opens, because its result comes back
            // through WhiteboardMaker_OnWhiteboardQuestionChanged, which reads the field. Config
            // receives the stem directory currently held by the view model.
            WhiteboardMaker.Visibility = Visibility.Visible;
            WhiteboardMaker.Config(_questionViewModel.StemDir);
        }

        /// <summary>
        /// Runs when the whiteboard produces a directory; the directory's thumbnail becomes the
        /// displayed image for the part named by _whiteboardType. If the thumbnail cannot be
        /// loaded, a toast is shown and the part is left unchanged, so this path never sets a
        /// whiteboard type without an image. Any value other than Stem or Answer is treated as the
        /// explanation. Crop is disabled for whiteboard parts, whereas SetBitmapImage enables it.
        /// </summary>
        private void WhiteboardMaker_OnWhiteboardQuestionChanged(DradarelWhiteboardDirectory dir)
        {
            // 设置问题dir
            string thumbnailFile = dir.Thumbnail();
            var image = BitmapImageLoader.CreateNoPosition(thumbnailFile);
            if (image == null)
            {
                ToastMessage("白板缩略图获取失败");
                return;
            }
            if (_whiteboardType == QuestionBulidType.Stem)
            {
                _questionViewModel.TitleType = TitleType.Whiteboard;
                CropStemButton.IsEnabled = false;
                _questionViewModel.StemDir = dir;
                _questionViewModel.StemImage = image;
            }
            else if (_whiteboardType == QuestionBulidType.Answer)
            {
                _questionViewModel.AnswerType = AnswerType.Whiteboard;
                CropAnswerButton.IsEnabled = false;
                _questionViewModel.AnswerDir = dir;
                _questionViewModel.AnswerImage = image;
            }
            else
            {
                _questionViewModel.ExplainType = DradarelQuestionExplainType.Whiteboard;
                _questionViewModel.ExplainDir = dir;
                CropExplainButton.IsEnabled = false;
                _questionViewModel.ExplainImage = image;
            }
        }

        // 题干：截屏
        private void OnStemScreenCapture(bool hide = false)
        {
            ScreenCapture(QuestionBulidType.Stem, hide);
        }

        private void OnSelectQuestionType(object sender, RoutedEventArgs e)
        {
            QuestionTypePopup.IsOpen = true;
        }

        //---------------------------------------答案-------------------------------------------

        private AddStemPop AddAnswerPop()
        {
            if (_addAnswerPop != null)
                return _addAnswerPop;

            // Same lazy, cached pattern as the stem popup, anchored under the answer button, so
            // its handler is attached once.
            _addAnswerPop = new AddStemPop { PlacementTarget = AddAnswerButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
            _addAnswerPop.NotifyAddType += _addAnswerPop_NotifyAddType;
            return _addAnswerPop;
        }

        /// <summary>
        /// Same mapping as the stem popup, routed to the answer inputs; unlisted values do nothing.
        /// </summary>
        private void _addAnswerPop_NotifyAddType(AddStemType type)
        {
            switch (type)
            {
                case AddStemType.Text:
                    OnAnswerText();
                    break;
                case AddStemType.Picture:
                    OnAnswerSelectImage();
                    break;
                case AddStemType.Photo:
                    OnAnswerPhoto();
                    break;
                case AddStemType.Whiteboard:
                    OnAnswerWhiteboard();
                    break;
                case AddStemType.ScreenCapture:
                    OnAnswerScreenCapture(false);
                    break;
                case AddStemType.ScreenCapture2:
                    OnAnswerScreenCapture(true);
                    break;
            }
        }

        // 显示答案添加菜单
        private void OnAddAnswer(object sender, RoutedEventArgs e)
        {
            AddAnswerPop().Show();
        }

        // 裁剪答案图片
        private void OnCropAnswer(object sender, RoutedEventArgs e)
        {
            OnCrop(_questionViewModel.AnswerImage, QuestionBulidType.Answer);
        }

        // 答案：输入文字
        private void OnAnswerText()
        {
            TextInputResult result = TextInputWindow.Show(Application.Current.MainWindow,
                SiteConst.MaxAnswerTextCount,
                string.Empty,
                _questionViewModel.AnswerText, true, true, true);
            if (result.Cancel) return;

            // 如果答案是文本，文本内容为空，什么也不做
            if (_questionViewModel.AnswerType == AnswerType.Text && string.IsNullOrWhiteSpace(result.Content))
                return;

            // As with the stem, a blank result is ignored only when the answer is already text.
            // Otherwise the answer switches to text, and its crop button is disabled.
            _questionViewModel.AnswerType = AnswerType.Text;
            _questionViewModel.AnswerText = result.Content;
            CropAnswerButton.IsEnabled = false;
        }

        // 答案：插入图片
        private void OnAnswerSelectImage()
        {
            InsertPicture(QuestionBulidType.Answer);
        }

        // 答案：拍照
        private void OnAnswerPhoto()
        {
            StartPhoto(QuestionBulidType.Answer);
        }

        // 答案：白板
        private void OnAnswerWhiteboard()
        {
            // Stores Answer before opening the whiteboard, so the change handler writes the
            // answer's type, directory and image.
            _whiteboardType = QuestionBulidType.Answer;
            WhiteboardMaker.Visibility = Visibility.Visible;
            WhiteboardMaker.Config(_questionViewModel.AnswerDir);
        }

        // 拍照预览界面
        private void ShowPhotoViewer()
        {
            // 1. 展示拍照界面
            if (_photoViewer == null)
            {
                // The viewer is created only when none exists, so a second photo request while it
                // is open reuses it instead of adding another view. Init and the finish
                // subscription therefore happen once per created viewer.
                _photoViewer = ViewManager.Instance().Add<PhotoViewer>();
                _photoViewer.Init();
                _photoViewer.PhotoFinish += PhotoViewer_PhotoFinish;
            }
        }

        // 隐藏拍照预览界面
        private void HidePhotoViewer()
        {
            // Unsubscribes before removing, so a later PhotoFinish from the removed viewer cannot
            // reach this control. Clearing the field makes the next ShowPhotoViewer build a new
            // viewer. With no viewer it does nothing, which lets Goback call it unconditionally.
            if (_photoViewer != null)
            {
                _photoViewer.PhotoFinish -= PhotoViewer_PhotoFinish;
                ViewManager.Instance().Remove(_photoViewer);
                _photoViewer = null;
            }
        }

        // 拍照结果
        private void PhotoViewer_PhotoFinish(bool ok, BitmapImage image)
        {
            // The image is applied only when ok is true. The viewer is hidden either way, so a
            // failed or cancelled photo leaves the part unchanged and closes the viewer.
            if (ok)
            {
                SetBitmapImage(image, _photoType);
            }

            // 2. 隐藏拍照界面
            HidePhotoViewer();
        }

        // 答案：截屏
        private void OnAnswerScreenCapture(bool hide = false)
        {
            ScreenCapture(QuestionBulidType.Answer, hide);
        }

        /// <summary>
        /// _captureType records the target for the result, which arrives later. With hide set, the
        /// main window is minimized first so the app's own window is out of the way, and the notify
        /// handler restores it. The handler is attached before Capture so a notification raised
        /// during Capture is not missed, and it detaches itself afterwards. Exceptions are only
        /// logged.
        /// </summary>
        private void ScreenCapture(QuestionBulidType type, bool hide = false)
        {
            try
            {
                _captureType = type;

                //先把自己隐藏
                if (hide)
                {
                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
                }

                // 截图
                DradarelScreenCapture.Instance().ScreenCaptureNotify += AddQuestionControl_ScreenCaptureNotify;
                DradarelScreenCapture.Instance().Capture(0);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Restores the main window whenever it is minimized, however it got that way. The bitmap
        /// is applied only on success. The handler then detaches itself, so the next ScreenCapture
        /// again leaves a single subscription.
        /// </summary>
        private void AddQuestionControl_ScreenCaptureNotify(bool suc, BitmapImage bitmap)
        {
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                //再把自己显示
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }

            if (suc)
            {
                SetBitmapImage(bitmap, _captureType);
            }

            DradarelScreenCapture.Instance().ScreenCaptureNotify -= AddQuestionControl_ScreenCaptureNotify;
        }

        // 选项个数变化
        private void RangeBase_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated to an int and offset by 2 to give the option count: 2
            // gives 4, and 3.7 gives 3 + 2 = 5. Dividing by 1.0 leaves the value unchanged. The
            // count goes to both the label and the view model's StemOptionsCount.
            var value = (int)(Slider.Value / 1.0) + 2; // 相差1
            AlreadyContainOptionCountTextBlock.Text = Convert.ToString(value);
            _questionViewModel.StemOptionsCount = value;
        }

        // 翻看图片
        private void ShowPictureWatcher()
        {
            // The watcher is created on first preview and reused until its GoBack removes it,
            // after which the next preview builds a new one with a single handler.
            if (_pictureWatcher == null)
            {
                _pictureWatcher = ViewManager.Instance().Add<PictureWatcher>();
                _pictureWatcher.GoBack += PictureWatcher_OnGoBack;
            }
        }

        private void HidePictureWatcher()
        {
            if (_pictureWatcher != null)
            {
                ViewManager.Instance().Remove(_pictureWatcher);
                _pictureWatcher.GoBack -= PictureWatcher_OnGoBack;
                _pictureWatcher = null;
            }
        }

        private void PictureWatcher_OnGoBack()
        {
            HidePictureWatcher();
        }
        
        /// <summary>
        /// Preview works only when the sender is a PictureViewer showing a BitmapImage; any other
        /// sender or source type is ignored. ShowPictureWatcher runs first because SetPicture needs
        /// the watcher to exist.
        /// </summary>
        private void PictureViewer_OnPreview(object sender, RoutedEventArgs e)
        {
            // 图片预示
            var pictureViewer = sender as PictureViewer;
            if (pictureViewer == null) return;
            var source = pictureViewer.ImageSource as BitmapImage;
            if (source == null) return;
            ShowPictureWatcher();
            _pictureWatcher.SetPicture(source);
        }

        // 刷新图片
        private void SetBitmapImage(BitmapImage image, QuestionBulidType type)
        {
            // The single place where an image from a file, photo, capture or crop is assigned. It
            // switches that part to the image type and enables its crop button, so a crop result
            // replaces the image it came from. Any type other than Stem or Answer goes to the
            // explanation.
            if (type == QuestionBulidType.Stem)
            {
                _questionViewModel.StemImage = image;
                _questionViewModel.TitleType = TitleType.Image;
                CropStemButton.IsEnabled = true;
            }
            else if (type == QuestionBulidType.Answer)
            {
                _questionViewModel.AnswerImage = image;
                _questionViewModel.AnswerType = AnswerType.Image;
                CropAnswerButton.IsEnabled = true;
            }
            else
            {
                _questionViewModel.ExplainImage = image;
                _questionViewModel.ExplainType = DradarelQuestionExplainType.Image;
                CropExplainButton.IsEnabled = true;
            }
        }           

        // 进入编辑状态
        private void NewEditBar_OnEdit()
        {
            // 改变选择状态
            ChangeOptionTextListBoxSelectionMode(true);

            // 清除已经被选
            ResetOptionTextsSelected();
        }

        // 新建
        private void NewEditBar_OnNew()
        {
            // 添加文字
            if (!AddOptionText())
            {
                // Shown only when CanAdd refuses another option. A cancelled text window returns
                // true and shows nothing.
                MessageBox.Show(Application.Current.MainWindow, "选项个数已经达到最大上限");
            }
        }

        // 完成
        private void NewEditBar_OnFinish()
        {
            ChangeOptionTextListBoxSelectionMode(false);
        }

        // 删除
        private void NewEditBar_OnDelete()
        {
            // Deletes only after an explicit Yes; any other answer leaves the options as they are.
            // The edit bar is reset only after a confirmed delete.
            if (MessageBox.Show(Application.Current.MainWindow, "所有选中的选项都会被删除。\n确定要删除吗？", "提示", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            DeleteOptionTexts();
            NewEditBar.Reset();
        }

        // 添加一个选型
        private bool AddOptionText()
        {
            // Returns false only when the view model refuses another option. Cancelling the text
            // window still returns true, so the caller does not show the limit message.
            if (!_questionViewModel.CanAdd())
            {
                return false;
            }

            TextInputResult result = TextInputWindow.Show(Application.Current.MainWindow,
                                                          SiteConst.MaxOptionTextCount,
                                                          "答案选项", string.Empty, true, true, true);
            if (result.Cancel) return true;
            _questionViewModel.AddOneOptionText(result.Content);
            return true;
        }

        // 取消选择
        private void ResetOptionTextsSelected()
        {
            OptionTextListBox.SelectedIndex = -1;
        }

        // 删除
        private void DeleteOptionTexts()
        {
            // With nothing selected there is nothing to remove. The selection is copied into a
            // list before Remove, so removal works on a fixed snapshot rather than on
            // SelectedItems, which can change as options leave the list.
            var lst = OptionTextListBox.SelectedItems;
            if (lst == null || lst.Count == 0)
                return;
            var list = lst.Cast<QuestionOption>().ToList();
            _questionViewModel.Remove(list);
        }

        // 编辑选项
        private void OnEditOptionText(object sender, RoutedEventArgs e)
        {
            // The option comes from the clicked button's Tag. If the Tag is not a QuestionOption,
            // the window opens empty and the confirmed text is added as a new option instead of
            // edited.
            var option = ((Button)sender).Tag as QuestionOption;
            var content = string.Empty;
            if (option != null)
                content = option.Text;

            var result = TextInputWindow.Show(Application.Current.MainWindow,
                                                          SiteConst.MaxOptionTextCount,
                                                          "答案选项", content, true, true, true);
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

        // 多答案
        private void OnMultipleChoiceChecked(object sender, RoutedEventArgs e)
        {
            // The selection is cleared before the mode switch so no answer chosen under single
            // mode carries over. Only the choice and vote types have single and multiple forms;
            // Subjective and Survey are left unchanged.
            AnswerListBox.SelectedIndex = -1;
            AnswerListBox.SelectionMode = SelectionMode.Multiple;

            if (_questionViewModel.QuestionType == QuestionType.SingleChoice)
            {
                _questionViewModel.QuestionType = QuestionType.MultipleChoice;
            }
            else if (_questionViewModel.QuestionType == QuestionType.SingleVote)
            {
                _questionViewModel.QuestionType = QuestionType.MultipleVote;
            }
        }

        // 单答案
        private void OnMultipleChoiceUnchecked(object sender, RoutedEventArgs e)
        {
            // Mirrors the checked handler. Clearing first avoids keeping several selected answers
            // once the list allows only one.
            AnswerListBox.SelectedIndex = -1;
            AnswerListBox.SelectionMode = SelectionMode.Single;

            if (_questionViewModel.QuestionType == QuestionType.MultipleChoice)
            {
                _questionViewModel.QuestionType = QuestionType.SingleChoice;
            }
            else if (_questionViewModel.QuestionType == QuestionType.MultipleVote)
            {
                _questionViewModel.QuestionType = QuestionType.SingleVote;
            }
        }

        // 选择答案
        private void AnswerListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 选中的项
            var items = AnswerListBox.SelectedItems;
            // The full current selection is sent on every change rather than only the added or
            // removed items, so the view model's answer list is replaced as a whole each time.
            List<OptionViewModel> options = items.Cast<OptionViewModel>().ToList();
            _questionViewModel.SetAnswerList(options);
        }

        /// <summary>
        /// Keeps the edit bar's pending-delete count equal to the number of selected options, but
        /// only while the bar is in the Editing state.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 编辑时，即时刷新将要删除的个数
            if (NewEditBar.State == ToolbarState.Editing)
                NewEditBar.WillDeleteCount = OptionTextListBox.SelectedItems.Count;
        }

        private void ChangeOptionTextListBoxSelectionMode(bool multi)
        {
            // 改变选择状态
            OptionTextListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        // 选择题目类型
        private void QuestionTypeSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The popup closes on any selection. Indexes map as 0 choice, 1 subjective, 2 vote, 3
            // survey; choice and vote take their single or multiple form from IsMultiple. Any
            // other index changes nothing.
            QuestionTypePopup.IsOpen = false;
            var btn = sender as ListBox;
            if (btn == null) return;
            if (btn.SelectedIndex < 0)
                return;

            switch (btn.SelectedIndex)
            {
                case 0:
                    _questionViewModel.QuestionType = _questionViewModel.IsMultiple
                                                            ? QuestionType.MultipleChoice
                                                            : QuestionType.SingleChoice;
                    break;
                case 1:
                    _questionViewModel.QuestionType = QuestionType.Subjective;
                    break;
                case 2:
                    _questionViewModel.QuestionType = _questionViewModel.IsMultiple
                                                            ? QuestionType.MultipleVote
                                                            : QuestionType.SingleVote;
                    // Only the vote case clears the answer selection. When an answer was selected,
                    // this raises AnswerListBox_OnSelectionChanged, which sets the view model's
                    // answer list to empty.
                    AnswerListBox.SelectedIndex = -1;
                    break;
                case 3:
                    _questionViewModel.QuestionType = QuestionType.Survey;
                    break;
            }

            // Resetting to -1 lets the same entry be picked again later. The SelectionChanged
            // raised by this assignment returns at the negative-index check.
            btn.SelectedIndex = -1;
        }

        // 裁剪
        private void OnCrop(BitmapImage bitmap, QuestionBulidType cropType)
        {
            // _cropType is stored first because the cutter reports later through
            // PictureCutter_OnCropResult. The cutter must exist before SetPicture, so
            // ShowPictureCutter runs before it.
            _cropType = cropType;
            ShowPictureCutter();
            _pictureCutter.SetPicture(bitmap);
        }

        /// <summary>
        /// A failed crop changes nothing. A successful one replaces the image of the part named by
        /// _cropType and keeps that part's crop button enabled.
        /// </summary>
        public void HandleCropResult(bool success, BitmapImage image)
        {
            if (!success) return;
            SetBitmapImage(image, _cropType);
        }

        private void ShowPictureCutter()
        {
            if (_pictureCutter == null)
            {
                _pictureCutter = ViewManager.Instance().Add<PictureCutter>();
                _pictureCutter.CropResult += PictureCutter_OnCropResult;
            }
        }

        /// <summary>
        /// Applies the result before removing the cutter, and removes the cutter on failure too.
        /// </summary>
        private void PictureCutter_OnCropResult(bool success, BitmapImage image)
        {
            HandleCropResult(success, image);
            HidePictureCutter();
        }

        private void HidePictureCutter()
        {
            // Clearing the field makes the next crop create a new cutter and attach its handler
            // once.
            if (_pictureCutter != null)
            {
                ViewManager.Instance().Remove(_pictureCutter);
                _pictureCutter.CropResult -= PictureCutter_OnCropResult;
                _pictureCutter = null;
            }
        }

        // 添加解析
        private void OnAddExplain(object sender, RoutedEventArgs e)
        {
            AddExplainPop().Show();
        }

        // 添加解析
        private AddStemPop AddExplainPop()
        {
            if (_addExplainPop != null)
                return _addExplainPop;

            // Same lazy, cached pattern as the stem and answer popups, anchored under the
            // explanation button.
            _addExplainPop = new AddStemPop { PlacementTarget = AddExplainButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
            _addExplainPop.NotifyAddType += _addExplainPop_NotifyAddType;
            return _addExplainPop;
        }

        /// <summary>
        /// Same mapping as the other popups, routed to the explanation inputs; unlisted values do
        /// nothing.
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
                    OnExplainScreenCapture(false);
                    break;
                case AddStemType.ScreenCapture2:
                    OnExplainScreenCapture(true);
                    break;
            }
        }

        // 解析：输入文字
        private void OnExplainText()
        {
            // Uses the same limit constant as the answer text and starts from the current
            // explanation text.
            TextInputResult result = TextInputWindow.Show(Application.Current.MainWindow, SiteConst.MaxAnswerTextCount,
                string.Empty,
                _questionViewModel.ExplainText, true, true, true);
            if (result.Cancel) return;

            // 如果尚无解析，文本内容为空，什么也不做
            if (_questionViewModel.ExplainType == DradarelQuestionExplainType.None && string.IsNullOrWhiteSpace(result.Content))
                return;

            // Unlike the stem and answer, a blank result is ignored only when no explanation
            // exists yet. An existing text, image or whiteboard explanation is replaced by the
            // blank text.
            _questionViewModel.ExplainType = DradarelQuestionExplainType.Text;
            _questionViewModel.ExplainText = result.Content;
        }

         // 解析：插入图片
        private void OnExplainSelectImage()
        {
            InsertPicture(QuestionBulidType.Explain);
        }

        // 解析：拍照
        private void OnExplainPhoto()
        {
            StartPhoto(QuestionBulidType.Explain);
        }

        // 解析：白板
        private void OnExplainWhiteboard()
        {
            // Stores Explain before opening the whiteboard, so the change handler takes its final
            // branch and writes the explanation fields.
            _whiteboardType = QuestionBulidType.Explain;
            WhiteboardMaker.Visibility = Visibility.Visible;
            WhiteboardMaker.Config(_questionViewModel.ExplainDir);
        }

        // 解析：截屏
        private void OnExplainScreenCapture(bool hide = false)
        {
            // Same capture path as stem and answer; hide decides whether the main window is
            // minimized first.
            ScreenCapture(QuestionBulidType.Explain, hide);
        }

        // 裁剪解析图片
        private void OnCropExplain(object sender, RoutedEventArgs e)
        {
            // Same crop path as stem and answer, using the explanation image and target.
            OnCrop(_questionViewModel.ExplainImage , QuestionBulidType.Explain);
        }
    }
}
