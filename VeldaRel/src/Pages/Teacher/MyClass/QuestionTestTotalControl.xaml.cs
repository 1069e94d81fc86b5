/*
 * Shows a class's answer statistics for one test question at a time and can switch to showing the
 * question itself in an embedded Chromium page. Config takes the question entries and a start
 * index, and SelectTotalByIndex/OnSelectItemChanged set _index and _questionId and start
 * _delayTimer. When the timer ticks, TotalButton's checked state decides the request: the answer
 * statistics, which fill the view model, or the question info. The question info starts a
 * download, and DownloadCompleted hands the downloaded question to the browser. Clicking a
 * student's name on survey or subjective questions opens a marking control, and closing it with
 * changes reloads the statistics.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Downloader;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.QuestionHtml;
using VeldaRel.Waiting;
using System.Linq;
using VeldaRel.Business.ViewModel;

namespace VeldaRel.Pages.Teacher.MyClass
{
    /// <summary>
    /// QuestionTestTotalControl.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionTestTotalControl : IDownloadTaskSponsor
    {
        #region Fields
        /// <summary>
        /// Bound to AnswerTotalGrid; holds the statistics items, the question type and ratios, and
        /// the question guid that DownloadCompleted looks up.
        /// </summary>
        private readonly QuestionTotalDetailViewModel _questionTotalDetailViewModel =
            new QuestionTotalDetailViewModel();

		/// <summary>
		/// Each selection or page turn restarts this timer, and its tick handler reads the current
		/// _questionId when it fires.
		/// </summary>
		private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// WPF can raise Loaded more than once for the same control, so this flag keeps the tick
        /// handler from being subscribed twice.
        /// </summary>
        private bool _loaded;
        private int _courseId;
		private int _classId;
		/// <summary>
		/// Navigation treats entries with equal BigQuestionNo as one contiguous group, and reads
		/// the last entry's BigQuestionNo as the total question count.
		/// </summary>
		private IList<QuestionTestTotalInfos> _totalInfosList;

        /// <summary>
        /// Question id sent by both requests on the next timer tick.
        /// </summary>
        private int _questionId;
        private AnswerStudent _answerStudent;
		private QuestionMarkingControl _annotationControl;
        #endregion

        public QuestionTestTotalControl()
        {
            InitializeComponent();
            AnswerTotalGrid.DataContext = _questionTotalDetailViewModel;
        }

		#region Load

		private void QuestionTotalControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_loaded)
                return;
            _loaded = true;
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

		public int DownloadOverwrite(DradarelDownloadTask task)
		{
			return 0;
		}

		public void DownloadProgress(DradarelDownloadTask task, float progress)
		{
			
		}

		/// <summary>
		/// Called for the question task started in QuestionInfos_NotifyResult, which registers this
		/// control as the sponsor.
		/// </summary>
		public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
		{
			if (!suc)
			{
				ToastMessage("测验题下载失败。\r\n" + errorDescription);
				return;
			}

			// Re-wraps the finished task as a question task so its question manager can be
			// reached.
			DradarelQuestionDownloadTask dradarelTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
			DradarelQuestionManager questionManager = dradarelTask.QuestionManager();
			if (questionManager == null) return;

			// Looks up the guid stored when the question info arrived; if it is missing, the
			// method stops without any message.
			DradarelQuestion dradarelQuestion = questionManager.Find(_questionTotalDetailViewModel.QuestionGuid);
			if (dradarelQuestion == null) return;
			_questionTotalDetailViewModel.SetQuestionInfo(dradarelQuestion, false);
			ShowLoadStateLayout(0, LoadState.Success);
			// Before the page's first FrameLoadEnd this only caches the question, and
			// Chromium_FrameLoadEnd renders it later.
			LoadQuestionByBrowser(dradarelQuestion, _loadedBrowser);

		}

		/// <summary>
		/// Step 1 drives the statistics loading overlay; step 0 changes nothing visible.
		/// </summary>
		public void LoadTestDetailsAnswerTotal()
		{
			ShowLoadStateLayout(1, LoadState.Loading);
			PostNewTestDetailsAnswerTotalCommand(_classId, _courseId, _questionId);
		}
		#endregion

		#region Cache
		/// <summary>
		/// The mode is read at tick time, so switching views before the tick changes which request
		/// is sent.
		/// </summary>
		private bool _delayTimer_TimerTick()
		{
			if (TotalButton.IsChecked.HasValue && TotalButton.IsChecked.Value)
			{
				LoadTestDetailsAnswerTotal();
			}
			else
			{
				PostNewQuestionInfosCommand(_questionId);
			}
			return true;
		}

		#endregion

		#region Control Events

		private void OnGoBack(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        /// <summary>
        /// Chromium is disposed before Complete is raised.
        /// </summary>
        private void GoBack()
        {
            ((App)Application.Current).DoResetScrollViewerPos();
            _totalInfosList?.Clear();
			Chromium.Dispose();
            OnComplete();
        }
        #endregion

        #region Control events
        /// <summary>
        /// 完成事件
        /// </summary>
        public event CompleteEventHandle Complete;
        /// <summary>
        /// 触发完成事件
        /// </summary>
        protected virtual void OnComplete()
        {
            if (Complete != null)
            {
                Complete();
            }
        }
        #endregion
		/// <summary>
		/// Set only in Chromium_FrameLoadEnd; while false, question loading only caches and the
		/// page's turn buttons are not updated.
		/// </summary>
		private bool _loadedBrowser;

		/// <summary>
        /// 配置
        /// </summary>
        public void Config(int classId, int courseId, IList<QuestionTestTotalInfos> totalInfosList, int index)
        {
            // An empty list or an out-of-range index returns before any state or browser setup
            // changes.
            if (totalInfosList.Count == 0) return;
            if (totalInfosList.Count <= index) return;
            // Page address and JS object are set up while the page has not yet reported
            // FrameLoadEnd.
            if (!_loadedBrowser)
            {
                //注册JS交互对象  
                Chromium.Address = SiteConst.QuestionHtml;
	            QuestionHtmlCallbackObjectForJs obj = new QuestionHtmlCallbackObjectForJs();
				obj.TurnLeft += Obj_TurnLeft;
				obj.TurnRight += Obj_TurnRight;
	            // The page's script reaches TurnLeft/TurnRight through the name callbackObj.
	            Chromium.RegisterJsObject("callbackObj", obj, true);
            }
            ((App)Application.Current).DoResetScrollViewerPos();
	        _index = -1;
			_courseId = courseId;
	        _classId = classId;
	        _totalInfosList = totalInfosList;
			// Forces statistics mode so the first tick posts the statistics request.
			TotalButton.IsChecked = true;
			AnswerTotalGrid.Visibility = Visibility.Visible;
	        QuestionGrid.Visibility = Visibility.Collapsed;
			ShowLoadStateLayout(0, LoadState.Loading);
	        SelectTotalByIndex(index);
	        SetBigQuestionCount(_totalInfosList);
        }
		private void SetQuestionNo(QuestionTestTotalInfos infos)
		{
			// Example: BigQuestionNo 3 and SmallQuestionNo 2 give "第3-2题"; SmallQuestionNo 0
			// leaves the second text empty.
			IndexTextRun.Text = $"第{infos.BigQuestionNo}题";
			//小题号为0则不显示小题号
			//小题 题目序号为 大题序号-小题序号
			QuestionNoTextBlock.Text = infos.SmallQuestionNo == 0 ? string.Empty : $"第{infos.BigQuestionNo}-{infos.SmallQuestionNo}题";
		}
	    private void SetBigQuestionCount(IList<QuestionTestTotalInfos> list)
	    {
		    int completedCount = 0;
		    if (list != null && list.Count > 0)
		    {
			    // Example: big numbers 1,1,2,3,3 give "共3题"; a null or empty list gives "共0题".
			    completedCount = list.Last().BigQuestionNo;
		    }
		    CountTextRun.Text = $"共{completedCount}题";
		}

		#region 左右点击触发的事件
		private void Obj_TurnLeft(string msg)
		{
			//上一题
			TurnPage(true);
		}

		private void Obj_TurnRight(string msg)
		{
			//下一题
			TurnPage(false);

		}

		/// <summary>
		/// Turns by whole big questions, not single entries, landing on the first entry of the
		/// neighbouring group.
		/// </summary>
		private void TurnPage(bool isLeft)
		{
			//当前题号
			int tempIndex = isLeft
				? LastBigQuestion(_index)
				: NextBigQuestion(_index);
			// -1 means there is no neighbouring group, so _index stays and the same question is
			// requested again on the tick.
			_index = tempIndex != -1 ? tempIndex : _index;
			//显示隐藏按钮
			ShowHtmlTurnLeftRightButton(_index, _loadedBrowser);
			_questionId = _totalInfosList[_index].Id;
			SetQuestionNo(_totalInfosList[_index]);
			_delayTimer.Start();
		}
		#endregion
		#region Request network
		/// <summary>
		/// 发送请求Question
		/// </summary>
		/// <param name="questionId"></param>
		private void PostNewQuestionInfosCommand(int questionId)
		{
			// The question id alone is the request's URI parameter.
			CommandOfTestDetailsQuestionInfosOfMyClassInTeacher cmd = new CommandOfTestDetailsQuestionInfosOfMyClassInTeacher
			{
				UriParam = questionId
			};
			cmd.NotifyResult += QuestionInfos_NotifyResult;
			BusinessCommandManager.Start(cmd);
		}

		/// <summary>
		/// On success, stores the guid, creates a download task in the course's question library
		/// and starts it with this control as sponsor.
		/// </summary>
		private void QuestionInfos_NotifyResult(Command cmd)
		{
			try
			{
				if (cmd.LoadResult == LoadResult.Failed)
				{
					ShowLoadStateLayout(0, LoadState.Failed);
					ToastMessage(cmd.GetErrorMessage());
					return;
				}
				QuestionDetailModel model = (QuestionDetailModel)cmd.Model;
				_questionTotalDetailViewModel.QuestionGuid = model.Guid;

				DradarelQuestionManager questionManager = App.CacheDradarelCourseManager().QuestionLibrary();
				if (questionManager == null)
				{
					ShowLoadStateLayout(0, LoadState.Failed);
					ToastMessage("QuestionManager不能为空。");
					return;
				}
				DradarelQuestionDownloadTask task = App.DownloadTaskManager().CreateQuestionTask(questionManager);
				// The file URL is the configured question file root with the file name appended.
				task.SetInfo(model.Guid, (int)model.Version, PublicBusiness.RootUrlListModel.QuestionFileUrl + model.FileName,
					model.Name, (int)model.InfoVersion, model.SchoolStageId, model.GradeId, model.SubjectId,
					PublicBusiness.GetStageName(model.SchoolStageId), PublicBusiness.GetGradeName(model.GradeId),
					PublicBusiness.GetSubjectName(model.SubjectId));
				DownloadRequest request = new DownloadRequest
				{
					Sponsor = this,
					Task = task
				};
				App.DownloadTaskManager().StartTask(request);
			}
			catch (Exception ex)
			{
				// Exceptions are logged and not rethrown.
				LogHelper.WriteException(ex);
			}
		}

		/// <summary>
		/// TestDetails班级学生集体作答统计
		/// </summary>
		/// <param name="courseId"></param>
		/// <param name="classId"></param>
		/// <param name="questionId"></param>
		private void PostNewTestDetailsAnswerTotalCommand(int classId, int courseId, int questionId)
		{
			CommandOfTestDetailsAnswerTotalOfMyClassInTeacher cmd =
				new CommandOfTestDetailsAnswerTotalOfMyClassInTeacher
				{
					UriParam = new Business.Params.ClassCourseQuestionStatDetailParam
					{
						ClassId = classId,
						CourseId = courseId,
						QuestionId = questionId
					}
				};
			cmd.NotifyResult += AnswerTotal_NotifyResult;
			BusinessCommandManager.Start(cmd);
		}

		private void AnswerTotal_NotifyResult(Command cmd)
		{
			try
			{
				if (cmd.LoadResult == LoadResult.Failed)
				{
					ShowLoadStateLayout(1, LoadState.Failed);
					ToastMessage(cmd.GetErrorMessage());
					return;
				}
				// The overlay is hidden before the result is checked; an empty result shows a
				// toast and returns before Items is cleared.
				ShowLoadStateLayout(1, LoadState.Success);
				var model = (IList<ClassCourseQuestionStatDetailModel>)cmd.Model;
				if (model == null || model.Count == 0)
				{
					ToastMessage("暂无答题统计信息.");
					return;
				}
				_questionTotalDetailViewModel.Items.Clear();
				_questionTotalDetailViewModel.Add(model);
				// Scrolls the answer list back to its first entry for the new result.
				if (AnswerListBox.Items.Count > 0)
				{
					AnswerListBox.ScrollIntoView(AnswerListBox.Items[0]);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteException(ex);
			}
		}

		#endregion

		#region private method
		/// <summary>
		/// 选中问题
		/// </summary>
		/// <param name="index"></param>
		private void SelectTotalByIndex(int index)
		{

			// No bounds check here: Config checks the range, and OnPrevious/OnNext are reachable
			// only through buttons hidden at the ends.
			_index = index;
			// Example: with 5 entries, index 0 hides Previous and index 4 hides Next.
			PreviousButton.Visibility = index > 0 ? Visibility.Visible : Visibility.Collapsed;
			NextButton.Visibility = index < _totalInfosList.Count - 1
				? Visibility.Visible
				: Visibility.Collapsed;
			OnSelectItemChanged(_totalInfosList[index]);
		}

		/// <summary>
		/// 选中问题改变
		/// </summary>
		/// <param name="info"></param>
		private void OnSelectItemChanged(QuestionTestTotalInfos info)
		{
			SetQuestionNo(info);
			// The view model is reset, then refilled from the selected entry before the statistics
			// arrive.
			_questionTotalDetailViewModel.Reset();

			_questionTotalDetailViewModel.QuestionType = info.QuestionType;
			_questionTotalDetailViewModel.Id = info.Id;
			_questionTotalDetailViewModel.CorrentRatio = info.CorrentRatio;
			_questionTotalDetailViewModel.AnswerRatio = info.AnswerRatio;

			_questionId = info.Id;
			ShowLoadStateLayout(0, LoadState.Loading);
			_delayTimer.Start();
		}
		
		/// <summary>
		/// 显示班级问题答题统计加载动画
		/// </summary>
		/// <param name="visible"></param>
		/// <param name="loading"></param>
		private void ShowTestTotalLoadWaiting(bool visible, bool? loading = null)
		{
			if (loading != null)
			{
				TestTotalLoadWaiting.SetLayoutState(loading.Value);
			}
			TestTotalLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// 显示当前的步骤状态
		/// </summary>
		/// <param name="step"></param>
		/// <param name="state"></param>
		private void ShowLoadStateLayout(int step, LoadState state)
		{
			// Step 0 has empty branches for every state; any other step maps Loading to visible
			// and loading, Failed to visible and not loading, and Success to hidden.
			switch (step)
			{
				case 0:
					switch (state)
					{
						case LoadState.Loading: break;
						case LoadState.Failed: break;
						case LoadState.Success: break;
					}
					break;
				default:
					switch (state)
					{
						case LoadState.Loading:
							ShowTestTotalLoadWaiting(true, true);
							break;
						case LoadState.Failed:
							ShowTestTotalLoadWaiting(true, false);
							break;
						case LoadState.Success:
							ShowTestTotalLoadWaiting(false);
							break;
					}
					break;
			}
			
		}

		/// <summary>
		/// 重试获取数据
		/// </summary>
		private void OnTryLoadTestTotal()
		{
			ShowLoadStateLayout(1, LoadState.Loading);
			PostNewTestDetailsAnswerTotalCommand(_classId, _courseId, _questionId);
		}


		private void ToastMessage(string message)
		{
			Toaster.Toast(message,null,false,0,0,PlacementMode.Center,2000);
		}

		/// <summary>
		/// 主观题学生作业图片，修订改变试题判定及评语
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnClickStudentName(object sender, RoutedEventArgs e)
		{
			// Only survey and subjective questions open the student answer view.
			if (_questionTotalDetailViewModel.QuestionType != QuestionType.Survey &&
			    _questionTotalDetailViewModel.QuestionType != QuestionType.Subjective)
			{
				return;
			}
			// Each name button carries its AnswerStudent in Tag.
			AnswerStudent model = ((Button)sender).Tag as AnswerStudent;
			if (model == null) return;
			_answerStudent = model;

			if (_answerStudent != null)
			{
				string imgUrl = _answerStudent.AnswerPic;
				//学生上传了图片才展示该页面
				if (string.IsNullOrWhiteSpace(imgUrl)) return;
				//找到当前选中的学生在列表中的位置
				IList<AnswerStudent> list = new List<AnswerStudent>();
				int studentIndex = -1;
				//选项
				int itemIndex = -1;
				// Finds the answer group holding the clicked student and copies that group's whole
				// student list; example: the student at position 2 of a group of 4 gives a list of
				// 4 and studentIndex 2.
				foreach (AnswerDetailsViewModel item in _questionTotalDetailViewModel.Items)
				{
					for (int i = 0; i < item.StudentItems.Count; i++)
					{
						if (_answerStudent.Id == item.StudentItems[i].Id)
						{
							foreach (AnswerStudent student in item.StudentItems)
							{
								list.Add(new AnswerStudent
								{
									AnswerPic = student.AnswerPic,
									Id = student.Id,
									IsAnswer = student.IsAnswer,
									Name = student.Name
								});
							}
							studentIndex = i;
							itemIndex = item.Answer;
							break;
						}
					}
					if (studentIndex != -1) break;
				}
				// A group whose Answer value is -2 or lower does not open the answer view.
				if (itemIndex <= -2)
				{
					return;
				}
				if (studentIndex==-1)
				{
					return;
				}
				// Marking is allowed only for subjective questions whose entry has SmallQuestionNo
				// 0.
				OnWatchStudentAnswer(list.ToList(), studentIndex, _classId,_courseId,_questionId, _questionTotalDetailViewModel.QuestionType, _questionTotalDetailViewModel.QuestionType==QuestionType.Subjective && _totalInfosList[_index].SmallQuestionNo==0);
			}
		}

		protected virtual void OnWatchStudentAnswer(List<AnswerStudent> list, int index, int classId, int courseId, int questionId, QuestionType type,bool canMark)
		{
			// The marking control is created once and added to the view container; later calls
			// reuse it and only reconfigure it.
			ShowAnnotationControl();
			_annotationControl.Config(list,index, classId, courseId, questionId,type, canMark);
		}

		/// <summary>
		/// add annotation control
		/// </summary>
		private void ShowAnnotationControl()
		{
			if (_annotationControl == null)
			{
				_annotationControl = new QuestionMarkingControl();
				_annotationControl.CompleteAnnotation += AnnotationControl_OnCompleteAnnotation;
				App.ViewContainer()
					.Add(_annotationControl);
			}
		}

		/// <summary>
		/// remove annotation control
		/// </summary>
		private void HideWhiteboardAnnotationControl()
		{
			// Removes the control, unsubscribes and drops the reference, so the next
			// ShowAnnotationControl builds a fresh instance.
			if (_annotationControl != null)
			{
				App.ViewContainer()
					.Remove(_annotationControl);
				_annotationControl.CompleteAnnotation -= AnnotationControl_OnCompleteAnnotation;
				_annotationControl = null;
			}
		}

		/// <summary>
		/// complete annotation
		/// </summary>
		/// <param name="changed">annotation flag</param>
		private void AnnotationControl_OnCompleteAnnotation(bool changed)
		{
			// Statistics are reloaded only when the marking changed something.
			if (changed)
			{
				LoadTestDetailsAnswerTotal();
			}
			HideWhiteboardAnnotationControl();
		}


		#endregion

		#region 控制中心

		private void OnSelectTotal(object sender, RoutedEventArgs e)
		{
			AnswerTotalGrid.Visibility = Visibility.Visible;
			QuestionGrid.Visibility = Visibility.Collapsed;
			// Moves to the first entry of the current big question; example: big numbers 1,2,2,2
			// at index 3 give index 1.
			QuestionTestTotalInfos info = _totalInfosList[_index];
			//找到该题首次出现的索引
			for (int i = 0; i < _index; i++)
			{
				if (info.BigQuestionNo == _totalInfosList[i].BigQuestionNo)
				{
					_index = i;
					break;
				}
			}
			SelectTotalByIndex(_index);
		}

		private void OnSelectQuestion(object sender, RoutedEventArgs e)
		{
			AnswerTotalGrid.Visibility = Visibility.Collapsed;

			QuestionGrid.Visibility = Visibility.Visible;
			//显示
			ShowHtmlTurnLeftRightButton(_index, _loadedBrowser);
			// The question's file is requested on the next tick through its id.
			QuestionTestTotalInfos info = _totalInfosList[_index];
			//找到题目文件

			LoadQuestionById(info.Id);
		}

		/// <summary>
		/// 上一个大题第一个小题的坐标
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		private int LastBigQuestion(int index)
		{
			// Scans back for the nearest entry with a different big number, then scans forward
			// from 0 for that number's first entry. Example: big numbers 1,1,2,3,3 at index 3 give
			// 2, at index 2 give 0, and at index 0 give -1.
			int tempIndex = -1;
			QuestionTestTotalInfos info = _totalInfosList[index];
			for (int i = index - 1; i >= 0; i--)
			{
				if (info.BigQuestionNo != _totalInfosList[i].BigQuestionNo)
				{
					tempIndex = i;
					//找到之前的最后一题
					break;
				}
			}
			if (tempIndex!=-1)
			{
				//拿该坐标找到之前这一个大题的第一题
				for (int i = 0; i <= tempIndex; i++)
				{
					if (_totalInfosList[tempIndex].BigQuestionNo == _totalInfosList[i].BigQuestionNo)
					{
						tempIndex = i;
						break;
					}
				}
			}
			
			return tempIndex;
		}

		/// <summary>
		/// 下一个大题第一题的坐标
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		private int NextBigQuestion(int index)
		{
			// Returns the first following entry with a different big number, or -1. Example: big
			// numbers 1,1,2 at index 0 give 2, and at index 2 give -1.
			int tempIndex = -1;
			QuestionTestTotalInfos info = _totalInfosList[index];
			for (int i = index + 1; i < _totalInfosList.Count; i++)
			{
				if (info.BigQuestionNo != _totalInfosList[i].BigQuestionNo)
				{
					tempIndex = i;
					//找到下一题
					break;
				}
			}
			return tempIndex;
		}
		#endregion


		#region load question


		/// <summary>
		/// 加载问题
		/// </summary>
		/// <param name="id"></param>
		private void LoadQuestionById(int id)
		{
			_questionId = id;

			_delayTimer.Start();
		}
		/// <summary>
		/// Last downloaded question, kept so Chromium_FrameLoadEnd can render it once the page is
		/// ready.
		/// </summary>
		private DradarelQuestion _dradarelQuestion;
		/// <summary>
		/// 加载
		/// </summary>
		/// <param name="dradarelQuestion"></param>
		/// <param name="loadedBrowser"></param>
		private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
		{
			_dradarelQuestion = dradarelQuestion;
			// The question is stored even when the page is not ready, so it can be rendered later.
			if (!loadedBrowser) return;

			if (dradarelQuestion == null)
			{
				return;
			}
			//配置显示答案
			bool showAnswer = dradarelQuestion.IsShowCorrectAnswer();
			ChromiumBrowserFunc.ShowQuestionAnswer(Chromium,showAnswer);
			//拿到问题json文件
			string json = dradarelQuestion.GetRenderJson();

			ChromiumBrowserFunc.LoadQuestions(Chromium, json, "");
		}

		/// <summary>
		/// CefSharp raises FrameLoadEnd outside the WPF UI thread, so the page setup is marshalled
		/// to the dispatcher.
		/// </summary>
		private void Chromium_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
		{
			Application.Current.Dispatcher.BeginInvoke(
				new Action(
					() =>
					{
						ShowHtmlTurnLeftRightButton(_index, true);
						// 教师查看
						ChromiumBrowserFunc.ShowQuestionTeacherWatch(Chromium);
						LoadQuestionByBrowser(_dradarelQuestion, true);
						_loadedBrowser = true;
					}), new object[0]);
		}

		/// <summary>
		/// 展示显示左右选择题
		/// </summary>
		/// <param name="index"></param>
		/// <param name="loadedBrowser"></param>
		private void ShowHtmlTurnLeftRightButton(int index, bool loadedBrowser)
		{
			if (!loadedBrowser) return;
			// Left shows when the current big number differs from the first entry's, right when it
			// differs from the last entry's; example: big numbers 1,1,2,3 at index 1 give left
			// false and right true.
			bool isLeft = index > 0 && _totalInfosList[index].BigQuestionNo != _totalInfosList.First().BigQuestionNo;
			bool isRight = index != -1 && _totalInfosList[index].BigQuestionNo != _totalInfosList.Last().BigQuestionNo;
			ChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, isLeft, isRight);
		}

		#endregion

		#region 上一题下一题
		/// <summary>
		/// 上一题
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPrevious(object sender, RoutedEventArgs e)
		{
			// Relies on Previous being hidden at index 0, so preIndex is never negative.
			int preIndex = _index - 1;
			SelectTotalByIndex(preIndex);
		}
		/// <summary>
		/// 下一题
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnNext(object sender, RoutedEventArgs e)
		{
			int tempIndex = _index + 1;
			SelectTotalByIndex(tempIndex);
		}

		private int _index;

		#endregion

		#region scroll viewer mouse control

		private void PanelScrollViewer_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Scrolls by the raw wheel delta; a positive delta (wheel up) lowers the offset, for
			// example 120 units per standard notch.
			double offset = PanelScrollViewer.VerticalOffset;
			PanelScrollViewer.ScrollToVerticalOffset(offset - e.Delta);
		}

		#endregion

	}
}
