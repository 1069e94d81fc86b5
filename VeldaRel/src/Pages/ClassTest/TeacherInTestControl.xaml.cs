/*
 * Shows a test running in class: the question from the local library, the elapsed time,
 * per-student answers and an optional correct answer. Config must be called first. It resets the
 * view, loads the question, starts the duration timer and hands the sub-activity to the view
 * model. Stopping the sub-activity goes through the in-class teacher object set by
 * SetInClassTeacher. Going back while testing first asks how to stop, and the Complete event tells
 * the owner the control is done.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Student.MyClass;
using VeldaRel.Pages.Whiteboard;
using Microsoft.Win32;

namespace VeldaRel.Pages.ClassTest
{
	public partial class TeacherInTestControl : UserControl
	{
		/// <summary>
		/// Raised through OnComplete, from OnGoBack or EndTest.
		/// </summary>
		public event CompleteEventHandle Complete;

		private readonly ActivityQuestionTotalDetailViewModel _totalDetailViewModel =
			new ActivityQuestionTotalDetailViewModel();

		/// <summary>
		/// Set by Config. UpdateDuration, UpdateStat, OnClickStudentName and the stop calls all
		/// read it, so they rely on Config having run.
		/// </summary>
		private DradarelQuestionSubActivity _subActivity;
		/// <summary>
		/// True from Config until OnEndTest; OnGoBack prompts only while it is true.
		/// </summary>
		private bool _testing;
		/// <summary>
		/// Started by Config and stopped when the test ends; each tick refreshes the elapsed-time
		/// text.
		/// </summary>
		private readonly DelayTimer _durationTimer = new DelayTimer(1000);
		private DradarelInClassTeacher _inClassTeacher;

		public TeacherInTestControl()
		{
			InitializeComponent();
			_durationTimer.TimerTick += _durationTimer_TimerTick;
			QuestionContent.DataContext = _totalDetailViewModel;
			QuestionCorrectAnswer.DataContext = _totalDetailViewModel;
			TotalGrid.DataContext = _totalDetailViewModel;
			this.ActivityExplainControl.SetWatchMode(false);
		}

		private bool _durationTimer_TimerTick()
		{
			UpdateDuration();
			return false;
		}

		private void OnGoBack(object sender, RoutedEventArgs e)
		{
			if (_testing)
			{
				const string msg = "测验进行中，是否结束本次测验？";
				const string caption = "";

				// -1 cancels and leaves the test running. 0 calls StopQuestionSubActivity with
				// false, and any other result calls it with true.
				int rt = AskActivityMessageBox.Show(Application.Current.MainWindow, msg, caption, true);

				switch (rt)
				{
					case 0:
						if (_inClassTeacher != null)
						{
							_inClassTeacher.StopQuestionSubActivity(_subActivity.Guid(), false);
						}
						break;
					case -1:
						return;
					default:
						if (_inClassTeacher != null)
						{
							_inClassTeacher.StopQuestionSubActivity(_subActivity.Guid(), true);
						}
						break;
				}
				// _testing is not cleared here, because the control completes right after.
				_durationTimer.Stop();
			}
			StateTextBlock.Text = "网络状态：结束";
			OnComplete();
		}

		protected virtual void OnComplete()
		{

			var handler = Complete;
			if (handler != null) handler();
		}

		/// <summary>
		/// Ends the test but keeps the control open. Once _testing is false a further call does
		/// nothing.
		/// </summary>
		private void OnEndTest(object sender, RoutedEventArgs e)
		{
			if (_testing)
			{
				_durationTimer.Stop();
				if (_inClassTeacher != null)
				{
					_inClassTeacher.StopQuestionSubActivity(_subActivity.Guid(), false);
					LogHelper.Write("Teacher StopQuestionSubActivity:" + _subActivity.Guid());
				}
				_testing = false;
				EndTestButton.IsEnabled = false;
				TitleTextBlock.Text = "已结束";
				StateTextBlock.Text = "网络状态：结束";
			}
		}

		/// <summary>
		/// Closes the control from outside without asking and without calling
		/// StopQuestionSubActivity.
		/// </summary>
		public void EndTest()
		{
			ShowPictureWatcher(false);
			ActivityExplainControl.Visibility = Visibility.Collapsed;
			_durationTimer.Stop();
			OnComplete();
		}

		/// <summary>
		/// Returns false for a null sub-activity or a missing library or question. The UI reset,
		/// _testing and _subActivity are set before those lookups, so a false return after them
		/// still leaves the control marked as testing for this sub-activity.
		/// </summary>
		public bool Config(DradarelQuestionSubActivity subActivity)
		{
			if (subActivity == null)
			{
				return false;
			}
			ShowCorrectAnswerButton.Content = "显示答案";
			QuestionCorrectAnswer.Visibility = Visibility.Collapsed;
			StateTextBlock.Text = string.Empty;
			TitleTextBlock.Text = "测验中";
			EndTestButton.IsEnabled = true;
			_testing = true;
			_subActivity = subActivity;
			var guid = subActivity.QuestionGuid();
			var dradarelManager = App.LocalDradarelCourseManager().QuestionLibrary();
			if (dradarelManager == null)
			{
				return false;
			}
			var question = dradarelManager.Find(guid);
			if (question == null)
			{
				return false;
			}
			// Clearing the view model and both scroll positions keeps the previous test's content
			// from showing.
			_totalDetailViewModel.Reset();
			QuestionContent.ContentScrollViewer.ScrollToTop();
			QuestionCorrectAnswer.ContentScrollViewer.ScrollToTop();
			_totalDetailViewModel.SetQuestionInfo(question);
			_durationTimer.Start();
			// Called directly so the elapsed time appears before the first tick.
			UpdateDuration();
			UpdateStat(subActivity.Guid());
			return true;
		}

		private void UpdateDuration()
		{
			var span = _subActivity.PassedTime();
			var mmss = TimeConverter.SecondToMinuteString(span);
			UsedTimeTextBlock.Text = "已用时：" + mmss;
		}

		public void SetInClassTeacher(DradarelInClassTeacher teacher)
		{
			_inClassTeacher = teacher;
		}

		/// <summary>
		/// A call before Config, or for any other sub-activity's guid, is ignored.
		/// </summary>
		public void UpdateStat(string subActivityGuid)
		{
			LogHelper.Write("Teacher In Test UpdateStat");
			if (_subActivity == null)
			{
				return;
			}
			if (_subActivity.Guid() != subActivityGuid)
			{
				return;
			}
			_totalDetailViewModel.SetQuestionSubActivity(_subActivity);
		}

		private void QuestionCorrentAnswer_OnLookPicture(BitmapImage image)
		{
			if (image == null)
			{
				return;
			}
			OnLookPicture(image);
		}

		/// <summary>
		/// Reuses the one PictureWatcher element instead of creating a new one.
		/// </summary>
		protected virtual void OnLookPicture(BitmapImage image)
		{
			if (image == null)
			{
				return;
			}
			var watcher = PictureWatcher;
			watcher.SetPicture(image);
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
			var quesType = _subActivity.QuestionType();
			switch (quesType)
			{
				case QuestionType.Investigation:
				case QuestionType.Subjective:
					var answerStudents = new List<AnswerStudent>();
					int uiIdx = -1;
					// Copies every student of the row that holds the clicked student for the
					// explain control.
					foreach (var index in _totalDetailViewModel.Items)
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
								// The break leaves only the inner loop. The check after it stops
								// at the first row that contains the student, so uiIdx is the
								// position in that row.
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
					

					ActivityExplainControl.Visibility = Visibility.Visible;
					
					// The cloud flag is always false here, since Config loads only from the local
					// library.
					var suc = ActivityExplainControl.Config(_subActivity, answerStudents, uiIdx, false);
					if (!suc)
					{
						Toaster.Toast(this, "传入参数错误", false);
						ActivityExplainControl.Visibility = Visibility.Collapsed;
					}
					
					break;
			}
		}

		/// <summary>
		/// Toggles the answer panel and the button caption together; Config resets both to hidden.
		/// </summary>
		private void OnShowCorrectAnswer(object sender, RoutedEventArgs e)
		{
			if (QuestionCorrectAnswer.Visibility == Visibility.Collapsed)
			{
				QuestionCorrectAnswer.Visibility = Visibility.Visible;
				((Button)sender).Content = "隐藏答案";
			}
			else
			{
				QuestionCorrectAnswer.Visibility = Visibility.Collapsed;
				((Button)sender).Content = "显示答案";
			}
		}

		private void PictureViewer_OnPreview(object sender, RoutedEventArgs e)
		{
			var questionContent = sender as PictureLooker.PictureViewer;
			if (questionContent == null)
			{
				return;
			}
			var image = questionContent.ImageSource as BitmapImage;
			if (image == null)
			{
				return;
			}
			OnLookPicture(image);
		}

		public void SetStateText(string msg)
		{
			StateTextBlock.Text = msg;
		}

		private void ActivityExplainControl_OnComplete()
		{
			ActivityExplainControl.Visibility = Visibility.Collapsed;
		}

	}
}
