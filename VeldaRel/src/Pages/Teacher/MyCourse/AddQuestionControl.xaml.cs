/*
 * A WPF control where a teacher writes one question: a stem, an answer and an explanation, each
 * from text, a picture file, a camera photo, a whiteboard or a screen capture, plus answer options
 * and a question type. SetQuestions (course) or SetQuestionManager (library) must be called first;
 * it creates the blank question and sets _type, which decides where SaveQuestion appends it. OnOk
 * validates the input, asks for metadata, copies the view model into the question, appends it,
 * raises AppendQuestion and then Complete. The integer fields _photoType, _captureType,
 * _whiteboardType and _cropType record which part (0 stem, 1 answer, any other value the
 * explanation) the next asynchronous result fills, so each is set before its tool opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VeldaRel.Business.ViewModel;
using VeldaRel.Bridger;
using VeldaRel.Common;
using VeldaRel.Control;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Student.MyClass;
using VeldaRel.Pages.Whiteboard;
using VeldaRel.PictureLooker;

namespace VeldaRel.Pages.Teacher.MyCourse
{
	public partial class AddQuestionControl
	{
		/// <summary>
		/// Bound as the DataContext; it holds all entered content until SaveInfoIntoQuestion copies
		/// it into _dradarelQuestion, and it is reset on each setup and on leaving.
		/// </summary>
		private readonly AddQuestionViewModel _questionViewModel = new AddQuestionViewModel();

		/// <summary>
		/// Set only in course mode; SetQuestionManager sets it to null, and SaveQuestion reads it
		/// only when _type is Course.
		/// </summary>
		private DradarelQuestions _dradarelQuestions;
		private DradarelQuestion _dradarelQuestion;
		/// <summary>
		/// Read by SaveQuestion only when _type is Library.
		/// </summary>
		private DradarelQuestionManager _manager;
		private AddQuestionType _type = AddQuestionType.Course;

		// 添加题干
		private AddStemPop _addStemPop;
		/// <summary>
		/// Target of the next whiteboard result: 0 stem, 1 answer, any other value the explanation.
		/// </summary>
		private int _whiteboardType;
		private AddStemPop _addAnswerPop;

		/// <summary>
		/// True while this control has the shared photo viewer shown and subscribed, so show and
		/// hide each act only once.
		/// </summary>
		private bool _showPhoto;
		private int _photoType;

		private int _captureType;

		/// <summary>
		/// Null when no preview is open; a new watcher is created per preview and dropped on go
		/// back.
		/// </summary>
		private PictureWatcher _pictureWatcher;

		private int _cropType;
		private PictureCutter _pictureCutter;

		private AddStemPop _addExplainPop;

		public AddQuestionControl()
		{
			InitializeComponent();

			DataContext = _questionViewModel;
		}

		/// <summary>
		/// Course mode: the question is created by the given collection. The option count text is
		/// set to 4 directly to match slider value 2 (2 + 2), because assigning a value the slider
		/// already has raises no ValueChanged.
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

			// Cropping stays disabled until a non-whiteboard image is set for that part.
			CropStemButton.IsEnabled = false;
			CropAnswerButton.IsEnabled = false;
		}

		/// <summary>
		/// Library mode: the question is created by the manager with a null argument, and the
		/// course collection is cleared so SaveQuestion uses the manager.
		/// </summary>
		public void SetQuestionManager(ref DradarelQuestionManager manager)
		{
			_questionViewModel.Reset();

			_type = AddQuestionType.Library;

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
		/// These values prefill the metadata window that OnOk opens.
		/// </summary>
		public void SetCategory(int stageId, int gradeId, int subjectId, string stageName, string gradeName, string subjectName)
		{
			_questionViewModel.StageId = stageId;
			_questionViewModel.GradeId = gradeId;
			_questionViewModel.SubjectId = subjectId;
			_questionViewModel.StageName = stageName;
			_questionViewModel.GradeName = gradeName;
			_questionViewModel.SubjectName = subjectName;
		}

		public void Show()
		{
			(Application.Current as App).DoResetScrollViewerPos();
			Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Order matters: validation runs before the metadata window, and the view model receives
		/// metadata only if the window reports success. If saving fails, the control stays open
		/// with its content so the user can try again.
		/// </summary>
		private void OnOk(object sender, RoutedEventArgs e)
		{
			if (!CanSaveQuestion()) return;

			var metaDataCat = QuestionMetadataWindow.Show(Application.Current.MainWindow, _questionViewModel.StageId,
				_questionViewModel.StageName,
				_questionViewModel.GradeId, _questionViewModel.GradeName, _questionViewModel.SubjectId, _questionViewModel.SubjectName, _questionViewModel.Name,
				App.UserConfigInfos().Logined);
			if (!metaDataCat.Suc) return;

			_questionViewModel.StageId = metaDataCat.StageId;
			_questionViewModel.GradeId = metaDataCat.GradeId;
			_questionViewModel.SubjectId = metaDataCat.SubjectId;
			_questionViewModel.StageName = metaDataCat.StageName;
			_questionViewModel.GradeName = metaDataCat.GradeName;
			_questionViewModel.SubjectName = metaDataCat.SubjectName;
			_questionViewModel.Name = metaDataCat.Name;


			var saveSuccessful = SaveQuestion();
			if (saveSuccessful)
			{
				// 清空题目数据并返回
				Goback();
			}
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			Goback();
		}

		/// <summary>
		/// Shared exit for cancel and successful save: clears the view model, removes the photo
		/// viewer and its handler if shown, then raises Complete.
		/// </summary>
		private void Goback()
		{
			(Application.Current as App).DoResetScrollViewerPos();
			_questionViewModel.Reset();
			HidePhotoViewer();
			OnComplete();
		}

		/// <summary>
		/// Checks run in order, stem first, then answers and options; only the first failure's
		/// message is toasted, and the result is true only when both pass.
		/// </summary>
		private bool CanSaveQuestion()
		{
			var canSave = false;
			var message = string.Empty;
			if (!_questionViewModel.HadStem)
			{
				message = "缺少题干。";
			}
			else if (!_questionViewModel.HadAnswerAndOption(false))
			{
				message = _questionViewModel.ErrorMessge;
			}
			else
			{
				canSave = true;
			}

			if (!canSave)
			{
				ToastMessage(message);
			}

			return canSave;
		}

		/// <summary>
		/// 保存题目
		/// </summary>
		/// <returns> </returns>
		private bool SaveQuestion()
		{
			// The view model is copied into the question before appending. In both modes an Append
			// result of 0 counts as success and raises AppendQuestion with the question by
			// reference; any other result toasts a failure and keeps the control open.
			_questionViewModel.SaveInfoIntoQuestion(_dradarelQuestion);
			if (_type == AddQuestionType.Course)
			{
				if (_dradarelQuestions.Append(_dradarelQuestion) == 0)
				{
					OnAppendQuestion(ref _dradarelQuestion);
					return true;
				}
				else
				{
					ToastMessage("出题失败。");
					return false;
				}
			}
			else
			{
				if (_manager.Append(_dradarelQuestion) == 0)
				{
					OnAppendQuestion(ref _dradarelQuestion);
					return true;
				}
				else
				{
					ToastMessage("出题失败。");
					return false;
				}
			}
		}

		#region 抛出事件

		public event AppendQuestionEventHandle AppendQuestion;

		/// <summary>
		/// The handler is copied to a local first so an unsubscribe between the null check and the
		/// call cannot leave a null delegate.
		/// </summary>
		protected virtual void OnAppendQuestion(ref DradarelQuestion wktquestion)
		{
			var handle = AppendQuestion;
			if (handle != null) handle(ref wktquestion);
		}

		public event CompleteEventHandle Complete;

		protected virtual void OnComplete()
		{
			var handle = Complete;
			if (handle != null) handle();
		}

		private void ToastMessage(string message)
		{
			Toaster.Toast(message, null, false);
		}
		#endregion

		#region 添加题干
		/// <summary>
		/// Created on first use, anchored below AddStemButton, and subscribed once; later calls
		/// return the same popup.
		/// </summary>
		private AddStemPop AddStemPop()
		{
			if (null != _addStemPop) return _addStemPop;

			_addStemPop = new AddStemPop { PlacementTarget = AddStemButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
			_addStemPop.NotifyAddType += _addStemPop_NotifyAddType;
			return _addStemPop;
		}

		/// <summary>
		/// Maps the popup choice to a stem action; ScreenCapture2 is the same capture with the main
		/// window minimized first.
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
					OnStemScreenCapture();
					break;
				case AddStemType.ScreenCapture2:
					OnStemScreenCapture(true);
					break;
			}
		}

		/// <summary>
		/// 出题：输入题干
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAddStem(object sender, RoutedEventArgs e)
		{
			AddStemPop().Show();
		}

		private void OnCropStem(object sender, RoutedEventArgs e)
		{
			OnCrop(_questionViewModel.StemImage, 0);
		}

		/// <summary>
		/// The dialog is prefilled with the current stem text and limited to
		/// SiteConst.MaxStemCount. Cancel changes nothing; blank input is ignored only while no
		/// stem exists, otherwise it replaces the stem with text. Text cannot be cropped, so the
		/// crop button is disabled.
		/// </summary>
		private void OnStemText()
		{
			var result = TextInputWindow.Show(System.Windows.Application.Current.MainWindow, SiteConst.MaxStemCount, string.Empty,
				_questionViewModel.StemText);
			if (result.Cancel) return;
			if (_questionViewModel.TitleType == TitleType.None && string.IsNullOrWhiteSpace(result.Content)) return;
			_questionViewModel.TitleType = TitleType.Text;
			_questionViewModel.StemText = result.Content;

			CropStemButton.IsEnabled = false;
		}

		private void OnStemSelectImage()
		{
			InsertPicture(0);
		}

		/// <summary>
		/// insetPicType 0 fills the stem, 1 the answer, any other value the explanation. An empty
		/// path means the dialog was closed, and any exception while loading is logged with no
		/// change to the question.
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

				var src = BitmapLoader.Create(path, System.UriKind.Absolute);

				if (insetPicType == 0)
				{
					SetStemImage(src);

				}
				else if (insetPicType == 1)
				{
					SetAnswerImage(src);
				}
				else
				{
					SetExplainImage(src);
				}
			}
			catch (Exception ex)
			{
				VeldaRel.Log.LogHelper.WriteException(ex);
			}
		}

		private void OnStemPhoto()
		{
			StartPhoto(0);
		}

		/// <summary>
		/// If the camera fails to initialize, a message box is shown and _photoType is left
		/// unchanged. The type is stored before the viewer opens so PhotoViewer_PhotoFinish routes
		/// the photo correctly.
		/// </summary>
		private void StartPhoto(int photoType)
		{
			if (App.PhotoViewer().Init())
			{
				_photoType = photoType;
				ShowPhotoViewer();
			}
			else
			{
				MessageBox.Show(Application.Current.MainWindow, "未找到拍照设备！请确保您的设备能够正常工作。");
			}
		}

		/// <summary>
		/// The type is set before the maker opens, and the existing stem directory is passed so an
		/// earlier whiteboard can be continued.
		/// </summary>
		private void OnStemWhiteboard()
		{
			_whiteboardType = 0;
			WhiteboardMaker.Visibility = System.Windows.Visibility.Visible;
			WhiteboardMaker.Config(_questionViewModel.StemDir);
		}

		/// <summary>
		/// For each part the type and directory are stored before the thumbnail loads, so a failed
		/// thumbnail leaves the part as a whiteboard with its previous image. The set-image calls
		/// pass whiteboard true, which keeps that type and leaves cropping disabled.
		/// </summary>
		private void WhiteboardMaker_OnWhiteboardQuestionChanged(DradarelWhiteboardDirectory dir)
		{
			if (_whiteboardType == 0)
			{
				_questionViewModel.TitleType = TitleType.Whiteboard;
				CropStemButton.IsEnabled = false;

				_questionViewModel.StemDir = dir;
				var thumbnail = dir.Thumbnail();
				var image = BitmapLoader.CreateNoPosition(thumbnail, System.UriKind.Absolute);
				if (null == image)
				{
					ToastMessage("白板缩略图获取失败");
					return;
				}
				SetStemImage(image, true);
			}
			else if (_whiteboardType == 1)
			{
				_questionViewModel.AnswerType = AnswerType.Whiteboard;
				CropAnswerButton.IsEnabled = false;
				_questionViewModel.AnswerDir = dir;
				var thumbnail = dir.Thumbnail();
				var image = BitmapLoader.CreateNoPosition(thumbnail, System.UriKind.Absolute);
				if (null == image)
				{
					ToastMessage("白板缩略图获取失败");
					return;
				}
				SetAnswerImage(image, true);
			}
			else
			{
				_questionViewModel.ExplainType = DradarelQuestionExplainType.Whiteboard;
				_questionViewModel.ExplainDir = dir;
				var thumbnail = dir.Thumbnail();
				var image = BitmapLoader.CreateNoPosition(thumbnail, System.UriKind.Absolute);
				if (null == image)
				{
					ToastMessage("白板缩略图获取失败");
					return;
				}
				SetExplainImage(image, true);
			}
		}

		private void OnStemScreenCapture(bool hide = false)
		{
			ScreenCapture(0, hide);
		}

		/// <summary>
		/// The chosen entry is handled by QuestionTypeSelector_OnSelectionChanged.
		/// </summary>
		private void OnSelectQuestionType(object sender, RoutedEventArgs e)
		{
			QuestionTypePopup.IsOpen = true;
		}
		#endregion

		#region 添加答案
		/// <summary>
		/// Same lazy pattern as the stem popup, anchored below AddAnswerButton.
		/// </summary>
		private AddStemPop AddAnswerPop()
		{
			if (null != _addAnswerPop) return _addAnswerPop;

			_addAnswerPop = new AddStemPop { PlacementTarget = AddAnswerButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
			_addAnswerPop.NotifyAddType += _addAnswerPop_NotifyAddType;
			return _addAnswerPop;
		}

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
					OnAnswerScreenCapture();
					break;
				case AddStemType.ScreenCapture2:
					OnAnswerScreenCapture(true);
					break;
			}
		}

		private void OnAddAnswer(object sender, RoutedEventArgs e)
		{
			AddAnswerPop().Show();
		}

		private void OnCropAnswer(object sender, RoutedEventArgs e)
		{
			OnCrop(_questionViewModel.AnswerImage, 1);
		}

		/// <summary>
		/// Same rules as the stem text, limited to SiteConst.MaxAnswerTextCount.
		/// </summary>
		private void OnAnswerText()
		{
			var result = TextInputWindow.Show(System.Windows.Application.Current.MainWindow, SiteConst.MaxAnswerTextCount, string.Empty,
				_questionViewModel.AnswerText);
			if (result.Cancel) return;
			if (_questionViewModel.AnswerType == AnswerType.None && string.IsNullOrWhiteSpace(result.Content)) return;
			_questionViewModel.AnswerType = AnswerType.Text;
			_questionViewModel.AnswerText = result.Content;

			CropAnswerButton.IsEnabled = false;
		}

		private void OnAnswerSelectImage()
		{
			InsertPicture(1);
		}

		private void OnAnswerPhoto()
		{
			StartPhoto(1);
		}

		private void OnAnswerWhiteboard()
		{
			_whiteboardType = 1;
			WhiteboardMaker.Visibility = System.Windows.Visibility.Visible;
			WhiteboardMaker.Config(_questionViewModel.AnswerDir);
		}

		private void OnAnswerScreenCapture(bool hide = false)
		{
			ScreenCapture(1, hide);
		}
		#endregion

		#region 拍照
		/// <summary>
		/// The viewer is shared through App.PhotoViewer(); the flag keeps PhotoFinish from being
		/// subscribed twice, and HidePhotoViewer removes the handler again.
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
		/// The viewer is hidden whether or not a photo was taken; only a successful result changes
		/// the question.
		/// </summary>
		private void PhotoViewer_PhotoFinish(bool ok, BitmapImage image)
		{
			if (ok)
			{
				if (_photoType == 0)
				{
					SetStemImage(image);
				}
				else if (_photoType == 1)
				{
					SetAnswerImage(image);
				}
				else
				{
					SetExplainImage(image);
				}
			}
			HidePhotoViewer();
		}
		#endregion

		#region 截屏
		/// <summary>
		/// The handler subscribes before Capture starts and removes itself after one result. With
		/// hide set, the main window is minimized first and the handler restores it.
		/// </summary>
		private void ScreenCapture(int type, bool hide = false)
		{
			try
			{
				_captureType = type;
				if (hide)
				{
					Application.Current.MainWindow.WindowState = WindowState.Minimized;
				}
				App.ScreenCapture().ScreenCaptureNotify += AddQuestionControl_ScreenCaptureNotify;
				App.ScreenCapture().Capture(0);
			}
			catch (Exception ex)
			{
				VeldaRel.Log.LogHelper.WriteException(ex);
			}
		}

		/// <summary>
		/// The window is restored if minimized, whether or not this capture minimized it.
		/// </summary>
		private void AddQuestionControl_ScreenCaptureNotify(bool suc, BitmapImage bitmap)
		{
			if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
			{
				Application.Current.MainWindow.WindowState = WindowState.Normal;
			}

			if (suc)
			{
				if (_captureType == 0)
				{
					SetStemImage(bitmap);
				}
				else if (_captureType == 1)
				{
					SetAnswerImage(bitmap);
				}
				else
				{
					SetExplainImage(bitmap);
				}
			}
			App.ScreenCapture().ScreenCaptureNotify -= AddQuestionControl_ScreenCaptureNotify;
		}
		#endregion

		/// <summary>
		/// 设置题目选项个数
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RangeBase_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The slider position maps to an option count with an offset of 2: position 0 gives 2
			// options, position 2 gives 4.
			var count = (int)Slider.Value + 2;
			AlreadyContainOptionCountTextBlock.Text = Convert.ToString(count);
			SetOptions(count);
		}

		private void SetOptions(int count)
		{
			_questionViewModel.StemOptionsCount = count;
		}

		#region 图片预览

		/// <summary>
		/// The watcher is added to the app's view container only when none is open.
		/// </summary>
		private void ShowPictureWatcher()
		{
			if (null == _pictureWatcher)
			{
				_pictureWatcher = new PictureWatcher();
				_pictureWatcher.GoBack += PictureWatcher_OnGoBack;
				App.ViewContainer().Add(_pictureWatcher);
			}
		}

		private void HidePictureWatcher()
		{
			if (null != _pictureWatcher)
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

		/// <summary>
		/// 图片预览
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PictureViewer_OnPreview(object sender, RoutedEventArgs e)
		{
			// Only previews whose source is a BitmapImage open the watcher; other senders or
			// sources are ignored.
			var imgControl = sender as PictureViewer;
			if (null == imgControl) return;
			var image = imgControl.ImageSource as BitmapImage;
			if (null == image) return;

			ShowPictureWatcher();
			_pictureWatcher.SetPicture(image);
		}

		/// <summary>
		/// With whiteboard true, the image is only a thumbnail: the caller has already set the
		/// whiteboard type, and cropping stays disabled. Otherwise the stem becomes an image and
		/// can be cropped.
		/// </summary>
		private void SetStemImage(BitmapImage image, bool whiteboard = false)
		{
			_questionViewModel.StemImage = image;

			if (!whiteboard)
			{
				_questionViewModel.TitleType = TitleType.Image;
				CropStemButton.IsEnabled = true;
			}
		}

		private void SetAnswerImage(BitmapImage image, bool whiteboard = false)
		{
			_questionViewModel.AnswerImage = image;

			if (!whiteboard)
			{
				_questionViewModel.AnswerType = AnswerType.Image;
				CropAnswerButton.IsEnabled = true;
			}
		}

		/// <summary>
		/// Unlike the stem and answer, this sets no crop button state.
		/// </summary>
		private void SetExplainImage(BitmapImage image, bool whiteboard = false)
		{
			_questionViewModel.ExplainImage = image;

			if (!whiteboard)
			{
				_questionViewModel.ExplainType = DradarelQuestionExplainType.Image;
			}
		}

		#region 答案池
		/// <summary>
		/// Edit mode switches the option list to multiple selection and clears any selection.
		/// </summary>
		private void NewEditBar_OnEdit()
		{
			ChangeOptionTextListBoxSelectionMode(true);
			ResetOptionTextsSelected();
		}

		/// <summary>
		/// AddOptionText returns false only when the view model refuses more options; a cancelled
		/// dialog still counts as true, so no limit message appears.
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
		/// The list returns to single selection whether or not the user confirmed the delete.
		/// </summary>
		private void NewEditBar_OnDelete()
		{
			var result = MessageBox.Show(Application.Current.MainWindow, "所有选中的选项都会被删除。\n确定要删除吗？", "提示", MessageBoxButton.YesNo);
			if (result == MessageBoxResult.Yes)
			{
				DeleteOptionTexts();
			}
			ChangeOptionTextListBoxSelectionMode(false);
		}

		private bool AddOptionText()
		{
			if (!_questionViewModel.CanAdd())
			{
				return false;
			}
			var result = TextInputWindow.Show(System.Windows.Application.Current.MainWindow, SiteConst.MaxOptionTextCount, "答案选项",
				string.Empty);
			if (result.Cancel) return true;
			_questionViewModel.AddOneOptionText(result.Content);
			return true;
		}

		private void ResetOptionTextsSelected()
		{
			OptionTextListBox.SelectedIndex = -1;
		}

		/// <summary>
		/// Nothing selected means nothing removed; the selected items are copied into a list before
		/// removal changes the collection.
		/// </summary>
		private void DeleteOptionTexts()
		{
			var selectedItems = OptionTextListBox.SelectedItems;
			if (null == selectedItems || selectedItems.Count == 0) return;
			var selected = selectedItems.Cast<QuestionOption>().ToList();
			_questionViewModel.Remove(selected);
		}

		/// <summary>
		/// The button's Tag carries the option being edited; with no option there, the entered text
		/// is added as a new option.
		/// </summary>
		private void OnEditOptionText(object sender, RoutedEventArgs e)
		{
			var option = (sender as Button).Tag as QuestionOption;
			var content = string.Empty;
			if (null != option) content = option.Text;

			var result = TextInputWindow.Show(System.Windows.Application.Current.MainWindow, SiteConst.MaxOptionTextCount, "答案选项",
				content);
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

		#region 设置题目选项中的答案
		/// <summary>
		/// Selection is cleared before the mode changes so an earlier single answer is not carried
		/// over. Only choice and vote types switch to their multiple forms; other types stay
		/// unchanged.
		/// </summary>
		private void OnMultipleChoiceChecked(object sender, RoutedEventArgs e)
		{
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

		/// <summary>
		/// The reverse of the checked handler: selection is cleared, and only multiple choice and
		/// multiple vote fall back to their single forms.
		/// </summary>
		private void OnMultipleChoiceUnchecked(object sender, RoutedEventArgs e)
		{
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

		/// <summary>
		/// Each change replaces the view model's answer list with everything currently selected.
		/// </summary>
		private void AnswerListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var selectedItems = AnswerListBox.SelectedItems;
			var optionViewModels = selectedItems.Cast<OptionViewModel>().ToList();

			_questionViewModel.SetAnswerList(optionViewModels);
		}
		#endregion

		/// <summary>
		/// The pending delete count is updated only while the toolbar is in its editing state.
		/// </summary>
		private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (NewEditBar.State == NewEditBar.ToolbarState.Editing)
				NewEditBar.WillDeleteCount = OptionTextListBox.SelectedItems.Count;
		}

		private void ChangeOptionTextListBoxSelectionMode(bool multi)
		{
			OptionTextListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
		}

		/// <summary>
		/// Index 0 is choice, 1 subjective, 2 vote (which also clears selected answers), 3 survey;
		/// IsMultiple picks single or multiple forms. SelectedIndex returns to -1 so the same entry
		/// can be picked again, and the change event this raises is ignored by the negative index
		/// check.
		/// </summary>
		private void QuestionTypeSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			QuestionTypePopup.IsOpen = false;
			var listBox = sender as ListBox;
			if (null == listBox) return;
			if (listBox.SelectedIndex < 0) return;

			switch (listBox.SelectedIndex)
			{
				case 0:
					_questionViewModel.QuestionType = _questionViewModel.IsMultiple ? QuestionType.MultipleChoice : QuestionType.SingleChoice;
					break;
				case 1:
					_questionViewModel.QuestionType = QuestionType.Subjective;
					break;
				case 2:
					_questionViewModel.QuestionType = _questionViewModel.IsMultiple ? QuestionType.MultipleVote : QuestionType.SingleVote;
					AnswerListBox.SelectedIndex = -1;
					break;
				case 3:
					_questionViewModel.QuestionType = QuestionType.Survey;
					break;
			}

			listBox.SelectedIndex = -1;
		}

		/// <summary>
		/// The crop target is stored before the cutter opens so HandleCropResult knows which part
		/// to replace.
		/// </summary>
		private void OnCrop(BitmapImage bitmap, int cropType)
		{
			_cropType = cropType;
			ShowPictureCutter();
			_pictureCutter.SetPicture(bitmap);
		}
		/// <summary>
		/// A failed crop leaves the image as it was; a success replaces it through the set-image
		/// methods, which also mark the part as an image.
		/// </summary>
		public void HandleCropResult(bool success, BitmapImage image)
		{
			if (!success) return;
			if (_cropType == 0)
			{
				SetStemImage(image);
			}
			else if (_cropType == 1)
			{
				SetAnswerImage(image);
			}
			else
			{
				SetExplainImage(image);
			}
		}

		private void ShowPictureCutter()
		{
			if (null == _pictureCutter)
			{
				_pictureCutter = new PictureCutter();
				_pictureCutter.CropResult += PictureCutter_OnCropResult;
				App.ViewContainer().Add(_pictureCutter);
			}
		}

		/// <summary>
		/// The result is applied first, then the cutter is removed; the next crop creates a new
		/// one.
		/// </summary>
		private void PictureCutter_OnCropResult(bool success, BitmapImage image)
		{
			HandleCropResult(success, image);
			HidePictureCutter();
		}

		private void HidePictureCutter()
		{
			if (null != _pictureCutter)
			{
				App.ViewContainer().Remove(_pictureCutter);
				_pictureCutter.CropResult -= PictureCutter_OnCropResult;
				_pictureCutter = null;
			}
		}

		private void OnAddExplain(object sender, RoutedEventArgs e)
		{
			AddExplainPop().Show();
		}

		/// <summary>
		/// Same lazy pattern as the stem popup, anchored below AddExplainButton.
		/// </summary>
		private AddStemPop AddExplainPop()
		{
			if (null != _addExplainPop) return _addExplainPop;

			_addExplainPop = new AddStemPop { PlacementTarget = AddExplainButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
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
					OnExplainScreenCapture();
					break;
				case AddStemType.ScreenCapture2:
					OnExplainScreenCapture(true);
					break;
			}
		}

		/// <summary>
		/// Same rules as the stem text, using the answer length limit,
		/// SiteConst.MaxAnswerTextCount.
		/// </summary>
		private void OnExplainText()
		{
			var result = TextInputWindow.Show(System.Windows.Application.Current.MainWindow, SiteConst.MaxAnswerTextCount, string.Empty,
				_questionViewModel.ExplainText);
			if (result.Cancel) return;
			if (_questionViewModel.ExplainType == DradarelQuestionExplainType.None && string.IsNullOrWhiteSpace(result.Content)) return;
			_questionViewModel.ExplainType = DradarelQuestionExplainType.Text;
			_questionViewModel.ExplainText = result.Content;
		}

		private void OnExplainSelectImage()
		{
			InsertPicture(2);
		}

		private void OnExplainPhoto()
		{
			StartPhoto(2);
		}

		private void OnExplainWhiteboard()
		{
			_whiteboardType = 2;
			WhiteboardMaker.Visibility = System.Windows.Visibility.Visible;
			WhiteboardMaker.Config(_questionViewModel.ExplainDir);
		}

		private void OnExplainScreenCapture(bool hide = false)
		{
			ScreenCapture(2, hide);
		}

		/// <summary>
		/// Passes the current explanation image with crop type 2, which HandleCropResult routes to
		/// SetExplainImage.
		/// </summary>
		private void OnCropExplain(object sender, RoutedEventArgs e)
		{
			OnCrop(_questionViewModel.ExplainImage, 2);
		}
	}
}
