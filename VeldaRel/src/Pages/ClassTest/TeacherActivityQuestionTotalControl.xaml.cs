/*
 * Shows the questions of an activity one at a time, each with its students' answers, and lets the
 * teacher move between them in a paged list. Config builds one list item per entry and selects
 * one. Selecting an item marks it, switches to the loading layout and starts a 200 ms delay timer,
 * whose tick scrolls to the item and loads it. A local question is read straight from the local
 * question library. A cloud question needs a command for its download info, then a download into
 * the cache library with this control as sponsor, and DownloadCompleted finishes that load.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.Student.MyClass;
using VeldaRel.Pages.Whiteboard;
using VeldaRel.PictureLooker;
using VeldaRel.ScrollListBox.XAML;
using VeldaRel.Waiting;
using Microsoft.Win32;

namespace VeldaRel.Pages.ClassTest
{
	public partial class TeacherActivityQuestionTotalControl : UserControl, IDownloadTaskSponsor
	{
		/// <summary>
		/// Set by Config. LoadQuestionInfo uses it to choose between the local library and the
		/// cloud download path, and it is passed on to the explain control.
		/// </summary>
		private bool _isCloud;
        private readonly ObservableCollection<ActivityQuestionTotalItem> 
				_activityQuestionTotalItems = new ObservableCollection<ActivityQuestionTotalItem>();
		/// <summary>
		/// Serves as the DataContext and is reset before every load; for a cloud question it also
		/// carries the guid from LoadQuestionInfo to DownloadCompleted.
		/// </summary>
		private readonly ActivityQuestionListTotalDetailViewModel _questionDetailViewModel
				= new ActivityQuestionListTotalDetailViewModel();
		/// <summary>
		/// Neither Config nor OnGoback clears this, but Config creates new item objects, so a stale
		/// reference here does not match the first item selected afterwards.
		/// </summary>
		private ActivityQuestionTotalItem _currentItem;
		/// <summary>
		/// The tick reads _currentItem when it fires, so it loads whichever item is selected at
		/// that moment.
		/// </summary>
		private readonly DelayTimer _delayTimer = new DelayTimer(200);

		public TeacherActivityQuestionTotalControl()
		{
			InitializeComponent();
			QuestionListBox.SetPageSize(5);
			ActivityExplainControl.SetWatchMode(true);
			_delayTimer.TimerTick += _delayTimer_TimerTick;
			QuestionListBox.ItemsSource = _activityQuestionTotalItems;
			DataContext = _questionDetailViewModel;
		}
		
		public int DownloadOverwrite(DradarelDownloadTask task)
		{
			return 0;
		}

		public void DownloadProgress(DradarelDownloadTask task, float progress)
		{
			
		}

		/// <summary>
		/// Sponsor callback for the download started in GetActivityQuestionInfo_NotifyResult.
		/// </summary>
		public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
		{
			
			if (!suc)
			{
				Toaster.Toast(this, "测验题下载失败。\r\n" + errorDescription, false);
				return;
			}
			// Rebuilds a question download task from the finished task's Ptr() to reach the
			// question manager it downloaded into.
			var downloaded = new DradarelQuestionDownloadTask(task.Ptr(), true);
			var manager = downloaded.QuestionManager();
			if (manager == null)
			{
				return;
			}
			// The lookup uses the guid that LoadQuestionInfo stored in the view model; a missing
			// manager or question returns without filling the view model.
			var que = manager.Find(_questionDetailViewModel.Guid);
			if (que == null)
			{
				return;
			}
			_questionDetailViewModel.SetQuestionInfo(que);
			// The sub-activity comes from the item that is selected when the download finishes.
			_questionDetailViewModel.SetQuestionActivity(_currentItem.QuestionSubActivity);
			ShowLayout(LoadState.Success);
		}

		private bool _delayTimer_TimerTick()
		{
			QuestionListBox.ScrollToView(_currentItem.Index);
			LoadQuestionInfo(_currentItem);
			return true;
		}

		private void OnGoback(object sender, RoutedEventArgs e)
		{
			_questionDetailViewModel.Reset();
			_activityQuestionTotalItems.Clear();
			Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Index must be in 0..items.Count-1 or the indexer throws. A null or empty list returns
		/// before anything is reset, so the previous content and visibility stay.
		/// </summary>
		public void Config(IList<ActivityAnswerTotalInfos> items, int index, bool isCloud = false)
		{
			if (items == null || items.Count == 0)
			{
				return;
			}
		
			_questionDetailViewModel.Reset();
			_activityQuestionTotalItems.Clear();
			_isCloud = isCloud;
			Visibility = Visibility.Visible;
			// Index is the position in items; it is used later to scroll the list and is copied
			// into the view model on load.
			for (var i = 0; i < items.Count; i++)
			{
				var vm = new ActivityQuestionTotalItem
				{
					Index = i,
					QuestionSubActivity = items[i].QuestionSubActivity
				};
				_activityQuestionTotalItems.Add(vm);
			}
			SelectedQuestion(_activityQuestionTotalItems[index]);
		}
		
		/// <summary>
		/// Only investigation and subjective questions open the explain control; other types do
		/// nothing.
		/// </summary>
		private void OnClickStudentName(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			if (button == null)
			{
				return;
			}
			var answerStudent = button.Tag as AnswerStudent;
			if (answerStudent == null)
			{
				return;
			}
			var quesType = _questionDetailViewModel.QuestionType;
			switch (quesType)
			{
				case QuestionType.Investigation:
				case QuestionType.Subjective:
					var answerStudents = new List<AnswerStudent>();
					int uiIdx = -1;
					// Copies every student in the first row of Items that contains the clicked Id,
					// with uiIdx as the clicked student's position in that row. For rows [A,B] and
					// [C,D,E], clicking D gives C,D,E and uiIdx 1.
					foreach (var index in _questionDetailViewModel.Items)
					{
						for (var i = 0; i < index.StudentItems.Count; i++)
						{
							if (answerStudent.Id == index.StudentItems[i].Id)
							{
								foreach (var answer in index.StudentItems)
								{
									answerStudents.Add(new AnswerStudent
									{
										AnswerPic = answer.AnswerPic,
										Id = answer.Id,
										IsAnswer = answer.IsAnswer,
										Name = answer.Name
									});
								}
								uiIdx = i;
								break;
							}
						}
						if (uiIdx != -1)
						{
							break;
						}
					}
					if (uiIdx == -1)
					{
						return;
					}
					var subActivity = _questionDetailViewModel.QuestionSubActivity();

					ActivityExplainControl.Visibility = Visibility.Visible;
					
					// If the explain control rejects the input, it is hidden again and an error
					// toast is shown.
					var suc = ActivityExplainControl.Config(subActivity, answerStudents, uiIdx, _isCloud);
					if (!suc)
					{
						Toaster.Toast(this, "传入参数错误", false);
						ActivityExplainControl.Visibility = Visibility.Collapsed;
					}
					
					break;
			}
		}

		private void OnTryLoadTestTotal()
		{
			ShowLayout(LoadState.Loading);
			LoadQuestionInfo(_currentItem);
		}

		private void OnSelectQuestion(object sender, RoutedEventArgs e)
		{
			if (sender == null)
			{
				return;
			}
			var button = sender as Button;
			if (button == null)
			{
				return;
			}
			SelectedQuestion((ActivityQuestionTotalItem)button.Tag);
		}

		/// <summary>
		/// A repeat click on the shown item is ignored. Otherwise the selection flags are swapped
		/// and the loading layout is shown, and the load itself waits for the timer tick.
		/// </summary>
		private void SelectedQuestion(ActivityQuestionTotalItem item)
		{
			if (_currentItem != null && _currentItem == item)
			{
				return;
			}
			if (_currentItem != item)
			{
				_delayTimer.Start();
				ShowLayout(LoadState.Loading);
				item.Selected = true;
				if (_currentItem != null)
				{
					_currentItem.Selected = false;
				}
				_currentItem = item;
			}
		}

		private void ShowTestTotalGrid(bool visible)
		{
			AnswerTotalGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// A null loading value leaves the waiting control's state unchanged and only sets its
		/// visibility.
		/// </summary>
		private void ShowTestTotalLoadWaiting(bool visible, bool? loading = null)
		{
			if (loading != null)
			{
				TestTotalLoadWaiting.SetLayoutState((bool)loading);
			}
			TestTotalLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Loading and Failed both hide the grid and show the waiting control, differing only in
		/// the state passed to it.
		/// </summary>
		public void ShowLayout(LoadState state)
		{
			switch (state)
			{
				case LoadState.Loading:
					ShowTestTotalGrid(false);
					ShowTestTotalLoadWaiting(true, loading: true);
					break;
				case LoadState.Failed:
					ShowTestTotalGrid(false);
					ShowTestTotalLoadWaiting(true, loading: false);
					break;
				case LoadState.Success:
					ShowTestTotalGrid(true);
					ShowTestTotalLoadWaiting(false);
					break;
			}
		}

		private void LoadQuestionInfo(ActivityQuestionTotalItem item)
		{
			_questionDetailViewModel.Reset();
			_questionDetailViewModel.Index = item.Index;
			//是否是云课程
			if (!_isCloud)
			{
				var guid = item.QuestionSubActivity.QuestionGuid();
				var dradarelManager = App.LocalDradarelCourseManager().QuestionLibrary();
				var question = dradarelManager.Find(guid);
				if (question != null)
				{
					_questionDetailViewModel.SetQuestionInfo(question);
				}
				else
				{
					Toaster.Toast(this, "包含的本地试题已经被删除！", false);
				}
				_questionDetailViewModel.SetQuestionActivity(item.QuestionSubActivity);
				ShowLayout(LoadState.Success);
				return;
			}
			// Cloud path: the result arrives later in GetActivityQuestionInfo_NotifyResult.
			var questionGuid = item.QuestionSubActivity.QuestionGuid();
			_questionDetailViewModel.Guid = questionGuid;
			PostNewGetActivityQuestionInfoCommand(questionGuid);
			
		}

		private void PostNewGetActivityQuestionInfoCommand(string guid)
		{
			var cmd = new CommandOfGetActivityQuestionDownloadByGuid { UriParam = guid };
			cmd.NotifyResult += GetActivityQuestionInfo_NotifyResult;
			App.CommandManager().Add(cmd);
		}

		/// <summary>
		/// On failure it shows the failed layout and the command's error message. Otherwise it
		/// creates a download task for the cache course's question library and starts it. Any
		/// exception is logged and not rethrown.
		/// </summary>
		private void GetActivityQuestionInfo_NotifyResult(Business.Command cmd)
		{
			try
			{
				if (cmd.LoadResult == CommandLoadResult.Failed)
				{
					ShowLayout(LoadState.Failed);
					Toaster.Toast(this, cmd.GetErrorMessage(), false);
					return;
				}
				ShowLayout(LoadState.Success);
				var questionDetail = (QuestionDetailModel)cmd.Model;
				var cacheDradarel = App.CacheDradarelCourseManager();
				var manager = cacheDradarel.QuestionLibrary();
				if (manager == null)
				{
					ShowLayout(LoadState.Failed);
					Toaster.Toast(this, "QuestionManager不能为空。", false);
					return;
				}
				var downloadTask = App.DownloadTaskManager().CreateQuestionTask(manager);
				// The file URL joins the configured question file root with the returned file
				// name, and the stage, grade and subject names are looked up from their ids.
				downloadTask.SetInfo(questionDetail.Guid,
					(int)questionDetail.Version,
					PublicBusiness.RootUrlListModel.QuestionFileUrl + questionDetail.FileName,
					questionDetail.Name,
					(int)questionDetail.InfoVersion,
					questionDetail.SchoolStageId,
					questionDetail.GradeId,
					questionDetail.SubjectId,
					PublicBusiness.GetStageName(questionDetail.SchoolStageId),
					PublicBusiness.GetGradeName(questionDetail.GradeId),
					PublicBusiness.GetSubjectName(questionDetail.SubjectId));
				var downloadRequest = new DownloadRequest
				{
					Sponsor = this,
					Task = downloadTask,
				};
				App.DownloadTaskManager().StartTask(downloadRequest);
			}
			catch (System.Exception e)
			{
				
				LogHelper.WriteException(e);
			}
		}

		private void QuestionContent_OnPreview(object sender, RoutedEventArgs e)
		{
			var questionContent = sender as PictureViewer;
			if (questionContent == null)
			{
				return;
			}
			var image = questionContent.ImageSource as BitmapImage;
			if (image == null)
			{
				return;
			}
			ShowPicture(image);
		}

		private void QuestionCorrectAnswer_OnLookPicture(BitmapImage image)
		{
			ShowPicture(image);
		}

		/// <summary>
		/// Each call adds a new PictureWatcher to the grid, and watcher_GoBack removes all of them
		/// at once.
		/// </summary>
		private void ShowPicture(BitmapImage image)
		{
			if (image == null)
			{
				return;
			}
			var watcher = new PictureWatcher();
			watcher.GoBack += watcher_GoBack;
			watcher.SetPicture(image);
			PictureWatcherGrid.Children.Add(watcher);
			PictureWatcherGrid.Visibility = Visibility.Visible;
		}

		private void watcher_GoBack()
		{
			PictureWatcherGrid.Children.Clear();
			PictureWatcherGrid.Visibility = Visibility.Collapsed;
		}
		
		private void ActivityExplainControl_OnComplete()
		{
			ActivityExplainControl.Visibility = Visibility.Collapsed;
		}
	}
}
