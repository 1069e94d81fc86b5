/*
 * Uploads a local activity, its questions and its students' answer packages to the cloud as a
 * chain of asynchronous steps. Upload(UploadPartType) runs one step, which either moves straight
 * to a later step or starts a BusinessCommandManager command. That command's NotifyResult handler
 * checks the cancel flag and the failure result, stores what came back in a field, and calls
 * Upload with the next step. Pending work is kept in field lists that are consumed from index 0
 * until they are empty. Progress, step text and the final Completed, Failed or Cancel result reach
 * callers only through the three events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Bridger;
using VeldaRel.Common;
using VeldaRel.Log;
using System.Linq;

namespace VeldaRel.Pages.ClassTest
{
	/// <summary>
	/// Keeps all run state in instance fields, so one instance drives one upload at a time.
	/// Upload(activity, classId) resets only the cancel flag, class id and activity, and
	/// CheckActivityInfo clears the answer-package record; every other field keeps its value until
	/// a step reassigns it.
	/// </summary>
	public class ActivityUploader
	{
		#region Nested

		/// <summary>
		/// Cloud id of the activity. It is first taken from the cloud check, where a value of 0 or
		/// less means the activity is not yet published, and is then replaced by the id that
		/// AddActivity returns. The answer check, the answer submission and the freeze update all
		/// use it.
		/// </summary>
		private int _activityId = 0;
		
        //内部类，用于批量更新SubQuestionid
        public class SubmitQuestionActivity
		{
            //子试题
            public DradarelSubQuestion SubQuestion;

            //子活动
            public DradarelQuestionSubActivity SubActivity;
		}

		#endregion

		#region Members

		#region Private

		/// <summary>
		/// 上传的活动作答包信息
		/// </summary>
		private readonly Dictionary<string, string> _answerPackageUploadRecordInfos = new Dictionary<string, string>();

		/// <summary>
		/// 课件
		/// </summary>
		private DradarelActivity _activity;

		/// <summary>
		/// 班级id
		/// </summary>
		private int _classId;

		/// <summary>
		/// Set by Cancel and cleared by Upload. Only the NotifyResult handlers read it, so a cancel
		/// takes effect when the command currently running reports back.
		/// </summary>
		private bool _cancel;

		/// <summary>
		/// 本地课件包含的有效试题guid列表
		/// </summary>
		private IList<string> _validGuidList;

		/// <summary>
		/// 有效的子试题列表
		/// </summary>
		private Dictionary<string, SubmitQuestionActivity> _subQuestionDict;

		/// <summary>
		/// 云端课件信息
		/// </summary>
		private CheckActivityInfoModel _checkActivityInfoModel;

		/// <summary>
		/// 需要上传的试题列表
		/// </summary>
		private IList<UploadQuestionInfo> _needUploadQuestionInfoList;

		/// <summary>
		/// Result of uploading the activity zip. AddActivityInfo reads its SourceFileUrl, so it is
		/// valid only on the path that went through UploadActivityContent.
		/// </summary>
		private UploadCourseModel _uploadCourseModel;

		/// <summary>
		/// 上传试题响应结果
		/// </summary>
		private UploadCourseModel _uploadQuestionModel;

		/// <summary>
		/// 客观题作答信息列表
		/// </summary>
		private IList<ActivityAnswerInfoModel> _activityAnswerInfoModelList;

		/// <summary>
		/// 活动题目作答信息
		/// </summary>
		private ActivityQuestionAnswerInfo _activityQuestionAnswerInfo = null;

		/// <summary>
		/// 小题分数信息下标
		/// </summary>
		private int _packageIndex = 0;

		/// <summary>
		/// Set by GetValidQuestionGuidList when the question library is missing or any question
		/// guid is not found locally. The CheckActivityInfo step then asks the user whether to
		/// continue.
		/// </summary>
		private bool _hasNullQuestion = false;

		#endregion

		#endregion

		#region Method.Public

		/// <summary>
		/// 上传
		/// </summary>
		/// <param name="activity">活动管理器</param>
		/// <param name="classId">教学班id</param>
		public void Upload(DradarelActivity activity, int classId)
		{
			// Clears a Cancel left over from an earlier run; otherwise the first handler of the
			// new run would stop it at once.
			_cancel = false;

			_classId = classId;

			_activity = activity;

			// Returns once the first command has been posted. The outcome arrives later through
			// UploadCompleted.
			Upload(UploadPartType.CheckActivityInfo);
		}

		/// <summary>
		/// 取消
		/// </summary>
		public void Cancel()
		{
			// Does not stop a command that is already running. The next handler to run sees the
			// flag and reports Cancel.
			_cancel = true;
		}

		#endregion

		#region Event
		/// <summary>
		/// 上传进度改变事件
		/// </summary>
		public event UploadProgressEventHandle UploadProgress;	
        //上传进度事件
		protected virtual void OnUploadProgress(double progress)
		{
			// Copying the delegate into a local first means an unsubscribe between the null check
			// and the call cannot leave a null to invoke.
			UploadProgressEventHandle handler = UploadProgress;
			if (handler != null) handler(progress);
		}

        //上传步骤事件进度
		private void OnUploadProgress(UploadPartType type)
		{
			// Maps each step to a fixed fraction between 0 and 1. For example,
			// AddStudentActivityAnswers reports 0.8, and any type not listed reports 0.
			double value = 0;

			switch(type)
			{
				case UploadPartType.CheckActivityInfo:
					value = 0.0;
					break;
				case UploadPartType.UploadActivityContent:
					value = 0.1;
					break;
				case UploadPartType.AddActivityInfo:
					value = 0.15;
					break;
				case UploadPartType.UploadQuestion:
					value = 0.2;
					break;
				case UploadPartType.AddQuestion:
					value = 0.3;
					break;
				case UploadPartType.AddQuestionInfo:
					value = 0.3;
					break;
				case UploadPartType.CheckQuestionAnswerInfo:
					value = 0.4;
					break;
				case UploadPartType.SubmitAnswer:
					value = 0.5;
					break;
				case UploadPartType.UploadAnswerPackage:
					value = 0.6;
					break;
				case UploadPartType.AddStudentActivityAnswers:
					value = 0.8;
					break;
				case UploadPartType.UpdateActivityIsFreeze:
					value = 0.9;
					break;
				case UploadPartType.Compeleted:
					value = 1.0;
					break;
			}

			OnUploadProgress(value);
		}

        

		/// <summary>
		/// 上传步骤变化事件
		/// </summary>
		public event UploadStepEventHandle UploadStep;

        //上传步骤事件
		protected virtual void OnUploadStep(string step)
		{
			UploadStepEventHandle handler = UploadStep;
			if (handler != null) handler(step);
		}

        //上传步骤文本
		private void OnUploadStep(UploadPartType type)
		{
			// Any type not listed sends an empty string.
			string text = string.Empty;

			switch (type)
			{
				case UploadPartType.CheckActivityInfo:
					text = "正在检查活动信息...";
					break;
				case UploadPartType.UploadActivityContent:
					text = "正在上传活动...";
					break;
				case UploadPartType.AddActivityInfo:
					text = "上传活动完成，正在写入数据库...";
					break;
				case UploadPartType.UploadQuestion:
					text = "正在上传试题...";
					break;
				case UploadPartType.AddQuestion:
					text = "上传试题完成，正在写入试题信息...";
					break;
				case UploadPartType.AddQuestionInfo:
					text = "正在写入试题信息...";
					break;
				case UploadPartType.CheckQuestionAnswerInfo:
					text = "正在检查作答信息...";
					break;
				case UploadPartType.SubmitAnswer:
					text = "正在准备提交作答信息...";
					break;
				case UploadPartType.UploadAnswerPackage:
					text = "正在上传答题包...";
					break;
				case UploadPartType.AddStudentActivityAnswers:
					text = "正在提交作答信息...";
					break;
				case UploadPartType.UpdateActivityIsFreeze:
					text = "更新活动冻结状态";
					break;
				case UploadPartType.Compeleted:
					text = "完成上传";
					break;
			}

			OnUploadStep(text);
		}

		/// <summary>
		/// 上传完成事件
		/// </summary>
		public event UploadCompletedEventHandle UploadCompleted;

        //上传完成事件
		protected virtual void OnUploadCompleted(UploadResultType action, string errormessage)
		{
			UploadCompletedEventHandle handler = UploadCompleted;
			if (handler != null) handler(action, errormessage);
		}

		#endregion

		#region Methods

		#region 上传过程相关

		/// <summary>
		/// 保存活动版本号
		/// </summary>
		/// <param name="version"></param>
		private void SaveActivityVersion(int version)
		{
			// Stores the version the cloud returned on the local activity. On a later upload,
			// ActivityHasChanged and the UploadActivityContent step can then find the versions
			// equal and skip the activity package.
			_activity.SetVersion(version);
		}

		/// <summary>
		/// 保存试题版本号
		/// </summary>
		/// <param name="dradarelQuestion"></param>
		/// <param name="version"></param>
		private void SaveDradarelQuestionInfoVersion(DradarelQuestion dradarelQuestion, int version)
		{
			dradarelQuestion.SetMetadataVersion(version);
		}

		/// <summary>
		/// 从活动管理器中读取活动包含的所有试题guid
		/// </summary>
		/// <returns></returns>
		public IList<string> GetValidQuestionGuidList()
		{
			//有无本地试题丢失(被删除)
			_hasNullQuestion = false;
			// Keeps only the guids that the local question library can resolve. For example, if
			// the activity has [A, B, C] and B is missing, the method returns [A, C] and sets
			// _hasNullQuestion.
			IList<string> questionGuidlist = _activity.GetQuestionGuidList();

			List<string> list = new List<string>();
			// With no library, it returns an empty list and sets the flag, so the user is still
			// asked before anything is sent to the cloud.
			DradarelQuestionManager questionManager = App.LocalDradarelCourseManager().QuestionLibrary();

			if (questionManager == null)
			{//试题管理器为空
				_hasNullQuestion = true;
				return list;
			}

			foreach (var guid in questionGuidlist)
			{
				DradarelQuestion dradarelQuestion = questionManager.Find(guid);

				if (dradarelQuestion == null)
				{//本地试题不存在
					_hasNullQuestion = true;
					continue;
				}
				list.Add(guid);
			}

            
			return list;
		}

        /// <summary>
        /// 从活动管理器中读取活动包含的所有子试题
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, SubmitQuestionActivity> GetValidSubQuestionGuidList()
        {

            // Maps each sub-question guid to its sub-question and owning sub-activity.
            // SubmitAnswer uses this map to turn a cloud answer record back into local answer
            // data.
            Dictionary<string, SubmitQuestionActivity> list = new Dictionary<string, SubmitQuestionActivity>();

            int subActivityCount = _activity.SubactivityCount();

            for (int i = 0 ;i < subActivityCount; i++)
            {
                DradarelQuestionSubActivity dradarelQuestionSubActivity = _activity.QuestionSubActivity(i);

                int subQuestionCount = dradarelQuestionSubActivity.SubQuestionCount();
                for (int j = 0; j < subQuestionCount; j++)
                {
                    DradarelSubQuestion dradarelSubQuestion = dradarelQuestionSubActivity.GetSubQuestionByIndex(j);
                    string subQuestionGuid = dradarelSubQuestion.QuestionGuid();

                    // Dictionary.Add throws on a guid that repeats across sub-activities. Upload's
                    // catch then ends the run as Failed.
                    list.Add(subQuestionGuid,new SubmitQuestionActivity(){SubQuestion = dradarelSubQuestion,SubActivity = dradarelQuestionSubActivity});
                   
                }
            }

            return list;
        }
		/// <summary>
		/// 过滤获取活动中云端不存在的试题(新的试题需上传试题信息和试题包)
		/// </summary>
		/// <returns></returns>
		private IList<UploadQuestionInfo> GetNeedUploadQuestionList(IList<QuestionVersionInfoModel> questionGuidList)
		{
			// Returns an empty list when the cloud sent no question list, the activity has no
			// sub-activities, or there is no local library. In each case the UploadQuestion step
			// goes straight on to the answers.
			List<UploadQuestionInfo> list = new List<UploadQuestionInfo>();

			if (questionGuidList == null || questionGuidList.Count == 0)
			{
				return list;
			}

			int subacivityCount = _activity.SubactivityCount();

			if (subacivityCount <= 0)
			{
				return list;
			}

			DradarelQuestionManager questionManager = App.LocalDradarelCourseManager().QuestionLibrary();
			if (questionManager == null)
			{
				return list;
			}

			for (int i = 0; i < subacivityCount; i++)
			{
				foreach (QuestionVersionInfoModel model in questionGuidList)
				{
					// Compares every sub-activity's question against every cloud entry and matches
					// them by guid. A question used by two sub-activities is therefore queued once
					// for each of them.
					DradarelQuestionSubActivity questionSubActivity = _activity.QuestionSubActivity(i);
					string questionGuid = questionSubActivity.QuestionGuid();
					DradarelQuestion dradarelQuestion = questionManager.Find(questionGuid);
					if (dradarelQuestion == null)
					{
						continue;
					}

					if (model.Guid != questionGuid)//不是当前试题 继续循环
					{
						continue; 
					}

					// QuestionId 0 means the cloud does not hold this question, so it is queued
					// with AllInfo set. Questions the cloud already has are queued for an info
					// update only when their metadata version differs.
					if (model.QuestionId == 0)
					{
						UploadQuestionInfo uploadQuestionInfo = new UploadQuestionInfo
						{
							AllInfo = true,
							DradarelQuestion = dradarelQuestion
						};
						list.Add(uploadQuestionInfo);
						continue;
					}

					// Example: the cloud reports QuestionId 5 with InfoVersion 3 while the local
					// metadata version is 4, so the question is queued with AllInfo false and only
					// its info is re-sent.
					if (model.InfoVersion != dradarelQuestion.MetadataVersion())
					{
						list.Add(new UploadQuestionInfo
						{
							AllInfo = false,
							DradarelQuestion = dradarelQuestion
						});
					}
				}
			}

			return list;
		}

		#region 获取云端课件信息

		/// <summary>
		/// 获取云端课件信息 是否存在
		/// 试题信息是否变化
		/// </summary>
		/// <param name="guid">课件guid</param>
		/// <param name="questionGuidList">活动试题guid列表</param>
		private void PostGetActivityInfoCommand(string guid, IList<string> questionGuidList)
		{
			// Sends the activity guid, the locally resolvable question guids and the current
			// teacher id. The reply carries the cloud activity id, its version and per-question
			// versions.
			var cmd = new CommandOfGetActivityInfoByGuid
			{
				DeliveryParam = new CheckActivityInfoParams
				{
					Guid = guid,
					QuestionGuidList = questionGuidList,
					TeacherId = App.UserConfigInfos().Id
				}
			};

			cmd.NotifyResult += GetActivityInfo_NotifyResult;
			BusinessCommandManager.Start(cmd);
		}

		private void GetActivityInfo_NotifyResult(Command cmd)
		{
			// Every handler checks cancel before failure, so a cancelled run always reports Cancel
			// even when its last command failed.
			if (_cancel)
			{
				OnUploadCompleted(UploadResultType.Cancel, "上传被取消");
				return;
			}

			if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
			{
				OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage());
				return;
			}

			// Later steps need this model, for example the version check in UploadActivityContent.
			// It must therefore be set before any of them runs.
			_checkActivityInfoModel = (CheckActivityInfoModel)cmd.Model;

			_activityId = _checkActivityInfoModel.ActivityId;

			// Built before the branch, but the b == 0 path jumps to CheckQuestionAnswerInfo and
			// never uploads the list.
			_needUploadQuestionInfoList = GetNeedUploadQuestionList(_checkActivityInfoModel.QuestionGuidList);

			if (_checkActivityInfoModel.ActivityId > 0)
			{
				// -1 means the cloud version is 0 or less, so the activity is uploaded without
				// asking. 0 means nothing changed, so only answers are sent. 1 means the activity
				// version or some question info differs, and the user is asked before overwriting.
				int b = ActivityHasChanged(((CheckActivityInfoModel)cmd.Model));
				if (b == -1)
				{
					//上传课件包
					Upload(UploadPartType.UploadActivityContent);
				}
				else if (b == 0)
				{
					//活动信息没有改变
					Upload(UploadPartType.CheckQuestionAnswerInfo);
				}
				else
				{
					if (MessageBox.Show(Application.Current.MainWindow, "云端已存在该活动，是否需要覆盖上传？", "提示", MessageBoxButton.YesNo) !=
						MessageBoxResult.Yes)
					{
						OnUploadCompleted(UploadResultType.Cancel, "上传被取消");
						return;
					}
					else
					{
						Upload(UploadPartType.UploadActivityContent);
					}
				}

				return;
			}

			// An ActivityId of 0 or less means the cloud does not have this activity, so the full
			// upload starts.
			Upload(UploadPartType.UploadActivityContent);
		}
		#endregion

		/// <summary>
		/// 上传方法
		/// </summary>
		/// <param name="type"></param>
		private void Upload(UploadPartType type)
		{
			// Catches exceptions thrown synchronously by a step, including lookups and casts. It
			// reports them as Failed with a fixed message after logging.
			try
			{
				switch (type)
				{
					case UploadPartType.CheckActivityInfo:
						// Answer packages recorded by an earlier run are forgotten, so each run
						// uploads its packages again.
						_answerPackageUploadRecordInfos.Clear();
						OnUploadStep(type);

						// This step shows text but no progress. It ends by posting the cloud
						// activity check, whose handler picks the next step.
						string activityGuid = _activity.Guid();
						_validGuidList = GetValidQuestionGuidList();
						if (_hasNullQuestion)
						{
							MessageBoxResult result = MessageBox.Show(Application.Current.MainWindow, "包含的本地试题已经被删除！\n是否仍然上传？", "提示",
								 MessageBoxButton.YesNo);

							if (result == MessageBoxResult.No)
							{
								OnUploadCompleted(UploadResultType.Cancel, "");
								return;
							}
						}

						//获取云端课件信息 如果存在发布课件
						PostGetActivityInfoCommand(activityGuid, _validGuidList);
						break;
					case UploadPartType.UploadActivityContent:
						int activityVersion = _activity.Version();			//活动版本号
						// Example: cloud version 7 and local version 7 skip the zip upload and
						// also the AddActivityInfo step, so _activityId stays the id from the
						// cloud check.
						if (_checkActivityInfoModel.Version != 0 && _checkActivityInfoModel.Version == activityVersion)
						{//如果云端活动的版本号不为0并且相同 不需要上传活动包
							Upload(UploadPartType.UploadQuestion);
						}
						else
						{
							OnUploadStep(type);

							OnUploadProgress(type);

							// The handler stores the uploaded file URL in _uploadCourseModel,
							// which AddActivityInfo needs.
							PostUploadActivityCommand(_activity.ZipFile());
						}
						break;
					case UploadPartType.AddActivityInfo:
						OnUploadStep(type);

						OnUploadProgress(type);

						string name = _activity.Name();//课件名称
						string guid = _activity.Guid();//课件guid



						// The stat base supplies the answered and correct rates. These are
						// converted to decimal for the publish command.
						ActivityQuestionStatBaseModel activityStatBase = _activity.StatBase();

						DradarelCourseCategory category = default(DradarelCourseCategory);//课件课程分类信息
						DradarelCourseCategoryName categoryName = default(DradarelCourseCategoryName);
						// CourseCategory fills both values by ref; only the subject id is sent.
						_activity.CourseCategory(ref category, ref categoryName);
						

						// The number of sub-activities is sent as the question count.
						int questionCount = _activity.SubactivityCount();//课件包含的子课件数量

						//发布活动/课件
						PostAddActivityCommand(name,
							_classId,
							category.Subject,
							questionCount,
							_uploadCourseModel.SourceFileUrl,
							guid,
							Convert.ToDecimal(activityStatBase.answered_rate),
							Convert.ToDecimal(activityStatBase.correct_rate));
						break;
					case UploadPartType.UploadQuestion:
						OnUploadStep(type);

						OnUploadProgress(type);

						// Handles one question per pass, always the head of the list. Each handler
						// removes the head and re-enters this step until the list is empty.
						if (_needUploadQuestionInfoList != null && _needUploadQuestionInfoList.Count > 0)
						{//要上传的试题列表里有数据 循环上传试题
							UploadQuestionInfo info = _needUploadQuestionInfoList[0];

							bool allInfo = info.AllInfo;
							DradarelQuestion dradarelQuestion = info.DradarelQuestion;

							// Only new questions for which IsAppQuestionType is true get a package
							// upload. Any other entry, new or changed, sends its info only.
							if (allInfo && dradarelQuestion.IsAppQuestionType())
							{//如果是新的试题并且是客观题 不能上传web端的试题
                                string fileName = dradarelQuestion.QuestionZipFile();
								PostUploadQuestionCommand(fileName);
							}
							else
							{//如果只上传试题信息，则直接走下一步 不上传试题包
								Upload(UploadPartType.AddQuestionInfo);
							}
						}
						else
						{//所有试题已经上传 则上传下一步(作答信息)
							// An empty or null list moves on to the answers.
							Upload(UploadPartType.CheckQuestionAnswerInfo);
						}
						break;
					case UploadPartType.AddQuestion:
						OnUploadStep(type);

						OnUploadProgress(type);
						// The head entry is the same question that UploadQuestion just sent as a
						// package.
						UploadQuestionInfo qinfo = _needUploadQuestionInfoList[0];
						DradarelQuestion q = qinfo.DradarelQuestion;

						int subQuestionCount = q.GetSubQuestionCount();
						// A question with no sub-questions is logged and dropped from the queue.
						// Nothing is sent to the cloud for it.
						if (subQuestionCount <= 0)
						{
							LogHelper.Write(string.Format("试题的SubQuestionCount==0,guid:{0},type:{1}",q.QuestionGuid(),q.Type()));
							_needUploadQuestionInfoList.Remove(_needUploadQuestionInfoList[0]);
							Upload(UploadPartType.UploadQuestion);
							return;
						}

						// Only the first sub-question supplies the objective answer, type and guid
						// for the cloud record.
						DradarelSubQuestionInfo subQuestionInfo = q.GetSubQuestionInfo(0);


						DradarelCourseCategory cate = q.Category();

						string questionName = q.Name();

						// Uses the package URL that UploadQuestion_NotifyResult stored. The
						// objective answer is narrowed to short for the command.
						PostAddActivityQuestionCommand(_uploadQuestionModel.SourceFileUrl,
							 (short)subQuestionInfo.objective_answer,
							 subQuestionInfo.type,
							 subQuestionInfo.guid,
							 cate.StudyStage,
							 cate.Grade,
							 cate.Subject,
							questionName);
						break;
					case UploadPartType.AddQuestionInfo:
						OnUploadStep(type);

						OnUploadProgress(type);

						// Sends only metadata. No package URL is involved, so this step can run
						// without UploadQuestion_NotifyResult.
						DradarelQuestion q2 = _needUploadQuestionInfoList[0].DradarelQuestion;
						string questionGuid = q2.QuestionGuid();

						DradarelCourseCategory cate2 = q2.Category();
						string name2 = q2.Name();
						PostAddActivityQuestionInfoCommand(questionGuid,
							cate2.StudyStage,
							cate2.Grade,
							cate2.Subject,
							name2);
						break;
					case UploadPartType.CheckQuestionAnswerInfo:
						OnUploadStep(type);

						OnUploadProgress(type);

                        // Rebuilt on every run so that SubmitAnswer resolves cloud guids against
                        // the current sub-activities.
                        _subQuestionDict = GetValidSubQuestionGuidList();

                        // The cloud is asked about every sub-question guid in dictionary order,
                        // under the activity id held at this point.
                        var guidlist = _subQuestionDict.Select(t => t.Value.SubQuestion.QuestionGuid()).ToList();

						// 获取作答信息
						PostCheckQuestionAnswerInfoCommand(_activityId, guidlist);
						break;
					case UploadPartType.SubmitAnswer:
						// Answer records are consumed from the head. Once none remain, the run
						// moves on to freezing the activity.
						if (_activityAnswerInfoModelList == null || _activityAnswerInfoModelList.Count == 0)
						{
							Upload(UploadPartType.UpdateActivityIsFreeze);
						}
						else
						{
							ActivityAnswerInfoModel answerInfoModel = _activityAnswerInfoModelList[0];
							// Only records whose Version is 0 have their local answers sent.
							// Records with any other version are dropped unsent.
							if (answerInfoModel.Version == 0)
							{
								try
								{
									#region AddStudentActivitys
									string subQuestionGuid = answerInfoModel.Guid;
									// The indexer throws if the cloud returns a guid that is not
									// in _subQuestionDict. The inner catch reports that as Failed.
									var activity = _subQuestionDict[subQuestionGuid];
									var subQuestion = activity.SubQuestion;

									// Collects the local student answers for this sub-question
									// within its sub-activity. A null result ends the run as
									// Failed with the guid in the message.
									_activityQuestionAnswerInfo = subQuestion.GetActivityQuestionAnswerInfo(activity.SubActivity);
									if (_activityQuestionAnswerInfo == null)
									{
										OnUploadCompleted(UploadResultType.Failed, string.Format("查找不到对应{0}的子活动", subQuestionGuid));
										return;
									}
									// Each answer record restarts package uploading at its first
									// student entry.
									_packageIndex = 0;

									//步骤7：上传试题作答结果
									Upload(UploadPartType.UploadAnswerPackage);
									#endregion
								}
								catch (Exception ex)
								{
									LogHelper.WriteException(ex);

									OnUploadCompleted(UploadResultType.Failed, "上传过程中出现异常");
								}
							}
							else
							{
								OnUploadStep(type);

								OnUploadProgress(type);

								// Each skipped record re-enters Upload synchronously, so a long
								// run of skipped records nests calls on the same stack.
								_activityAnswerInfoModelList.Remove(answerInfoModel);

								Upload(UploadPartType.SubmitAnswer);
							}
						}
						break;

					case UploadPartType.UploadAnswerPackage:

						OnUploadStep(type);

						OnUploadProgress(type);

						// Ends package uploading when there is no answer info, no student list, an
						// empty list, or the index has passed the last entry. For example, with 3
						// entries it stops once _packageIndex reaches 3.
						if (_activityQuestionAnswerInfo?.StudentAnswerInfoList == null || 
							_activityQuestionAnswerInfo.StudentAnswerInfoList.Count == 0 ||
						    !(_packageIndex < _activityQuestionAnswerInfo.StudentAnswerInfoList.Count))
						{
							// The step text and progress are raised here and again inside the
							// AddStudentActivityAnswers case, so listeners receive them twice.
							OnUploadStep(UploadPartType.AddStudentActivityAnswers);

							OnUploadProgress(UploadPartType.AddStudentActivityAnswers);

							Upload(UploadPartType.AddStudentActivityAnswers);

							break;
						}

						ActivityStudentAnswerInfo answerInfo = _activityQuestionAnswerInfo.StudentAnswerInfoList[_packageIndex];
						// Reuses a cloud URL already recorded in this run for the same
						// answer-package guid, so a shared package is uploaded once.
						string sourceUrlfile = GetSourceUrlfileByAnswerpackageGuid(answerInfo.AnswerPackageGuid);
						if (string.IsNullOrWhiteSpace(sourceUrlfile) && !string.IsNullOrWhiteSpace(answerInfo.AnswerPackagePath))
						{
							// Upload happens only when nothing is recorded and a local path
							// exists. The handler records the URL and advances the index.
							PostUploadAnswerPackageCommand(answerInfo.AnswerPackagePath);
						}
						else
						{
							// If both the recorded URL and the local path are empty, the answer
							// keeps an empty file name and is skipped.
							answerInfo.AnswerFileName = sourceUrlfile;

							_packageIndex++;

							Upload(UploadPartType.UploadAnswerPackage);
						}
						break;
					case UploadPartType.AddStudentActivityAnswers:
						OnUploadStep(type);

						OnUploadProgress(type);

						// Builds the submission from the answer info, whose entries now carry
						// their cloud file names, together with the current activity id.
						ActivityAnswerListParams param = _activityQuestionAnswerInfo.ConverterTo(_activityId);

						PostAddStudentActivityAnswersCommand(param);
						break;

					case UploadPartType.UpdateActivityIsFreeze:
						OnUploadStep(type);

						OnUploadProgress(type);
						// Runs once, after every answer record has been consumed.
						PostUpdateActivityIsFreezeCommand(_activityId);
						break;

					case UploadPartType.Compeleted:
						OnUploadStep(type);

						OnUploadProgress(type);

						// The only place a run ends as Completed.
						OnUploadCompleted(UploadResultType.Completed, string.Empty);
						break;
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteException(ex);

				OnUploadCompleted(UploadResultType.Failed, "上传过程中出现异常");
			}
		}

        /// <summary>
        /// 活动是否变化
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private int ActivityHasChanged(CheckActivityInfoModel info)
		{
			//活动Version为0则上传
			if (!(info.Version > 0))
			{
				// A cloud version of 0 or less forces a full upload without asking the user.
				return -1;
			}

			int activityVersion = _activity.Version();
			//试题信息是否变化
			bool flag = QuestionHasChanged(info.QuestionGuidList);

			// 活动不变试题变化还是需要覆盖上传
			if (info.Version == activityVersion && !flag)
			{
				//都没有改变
				return 0;
			}
			// Example: the cloud and local versions are both 3, but one question's InfoVersion
			// differs, so the method returns 1 and the user is asked to overwrite.
			return 1;
		}

		/// <summary>
		/// 检查试题是否改变了
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		private bool QuestionHasChanged(IList<QuestionVersionInfoModel> list)
		{
			// Returns true at the first question whose guid matches a cloud entry and whose
			// InfoVersion differs from the local metadata version.
			if (list == null || list.Count == 0)
			{
				//本地没有试题 不上传试题
				return false;
			}
			int num = _activity.SubactivityCount();

			if (num <= 0)
			{
				return false;
			}
			for (int i = 0; i < num; i++)
			{
				foreach (QuestionVersionInfoModel model in list)
				{
					DradarelQuestionSubActivity questionSubActivity = _activity.QuestionSubActivity(i);
					string questionGuid = questionSubActivity.QuestionGuid();
					DradarelQuestionManager questionManager = App.LocalDradarelCourseManager().QuestionLibrary();
					if (questionManager == null)
					{
						// This break and the one below leave only the inner loop, so the check
						// goes on with the next sub-activity.
						break;
					}
					DradarelQuestion dradarelQuestion = questionManager.Find(questionGuid);
					if (dradarelQuestion == null)
					{
						break;
					}
					if (model.Guid == dradarelQuestion.QuestionGuid())
					{
						if (model.InfoVersion != dradarelQuestion.MetadataVersion())
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		#region 上传课件包
		/// <summary>
		/// 上传活动
		/// </summary>
		/// <param name="path">压缩课件路径</param>
		private void PostUploadActivityCommand(string path)
		{
			// The handler saves the returned model, which AddActivityInfo reads for SourceFileUrl.
			var cmd = new CommandOfUploadActivityFile
			{
				DeliveryParam = path
			};

			cmd.NotifyResult += UploadActivityFile_NotifyResult;

			BusinessCommandManager.Start(cmd);
		}

		void UploadActivityFile_NotifyResult(Command cmd)
		{
			if (_cancel)
			{
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消");
				return;
			}

			if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
			{
				OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage());
				return;
			}

			// Stored before the next step because AddActivityInfo reads it.
			_uploadCourseModel = (UploadCourseModel)cmd.Model;

			//上传课件包成功以后 发布课件
			Upload(UploadPartType.AddActivityInfo);


		}
		#endregion

		#region 发布课件
		/// <summary>
		/// 发布课件
		/// </summary>
		/// <param name="name">活动名称</param>
		/// <param name="classId">班级id</param>
		/// <param name="subjectId">学科id</param>
		/// <param name="questionCount">题目数量</param>
		/// <param name="fileName">活动文件</param>
		/// <param name="guid">活动guid</param>
		/// <param name="answerRate">作答率</param>
		/// <param name="correctRate">正确率</param>
		private void PostAddActivityCommand(string name, int classId, int subjectId, int questionCount, string fileName, string guid, decimal answerRate, decimal correctRate)
		{
			var cmd = new CommandOfAddActivity
			{
				DeliveryParam = new ActivityInfoParams
				{
					Guid = guid,
					FileName = fileName,
					Name = name,
					ClassId = classId,
					SubjectId = subjectId,
					QuestionCount = questionCount,
					AnswerRate = answerRate,
					CorrectRate = correctRate,
					AccountId = App.UserConfigInfos().Id,
					TypeCode = 1
				}
			};

			cmd.NotifyResult += AddActivity_NotifyResult;
			BusinessCommandManager.Start(cmd);
		}

		void AddActivity_NotifyResult(Command cmd)
		{
			if (_cancel)
			{
				OnUploadCompleted(UploadResultType.Cancel, "上传被取消");
				return;
			}

			if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
			{
				OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage());
				return;
			}

			AcitivtyIdAndVersionModel model = (AcitivtyIdAndVersionModel)cmd.Model;

			// Replaces the id from the cloud check with the id of the published activity.
			_activityId = model.Id;

			// The version is cast to int before being stored locally.
			SaveActivityVersion((int)model.Version);

			//发布活动成功以后 开始上传试题
			Upload(UploadPartType.UploadQuestion);
		}
		#endregion

		#region 上传试题
		/// <summary>
		/// 上传试题包
		/// </summary>
		/// <param name="path">试题包路径</param>
		private void PostUploadQuestionCommand(string path)
		{
			var cmd = new CommandOfUploadQuestion
			{
				DeliveryParam = path
			};

			cmd.NotifyResult += UploadQuestion_NotifyResult;

			BusinessCommandManager.Start(cmd);
		}

		void UploadQuestion_NotifyResult(Command cmd)
		{
			if (_cancel)
			{
				OnUploadCompleted(UploadResultType.Cancel, "上传被取消");
				return;
			}

			if (cmd.LoadResult == LoadResult.Failed)
			{
				OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage());
				return;
			}

			// AddQuestion reads SourceFileUrl from this model.
			_uploadQuestionModel = (UploadCourseModel)cmd.Model;

			//上传试题包成功以后 上传试题信息
			Upload(UploadPartType.AddQuestion);
		}



		/// <summary>
		/// 添加云端试题
		/// </summary>
		/// <param name="fileName">试题包文件</param>
		/// <param name="answer">客观题答案</param>
		/// <param name="type">试题类型</param>
		/// <param name="guid">试题guid</param>
		/// <param name="stagedId">学段id</param>
		/// <param name="gradeId">年级id</param>
		/// <param name="subjectId">学科id</param>
		/// <param name="name">试题名称</param>
		private void PostAddActivityQuestionCommand(string fileName, short answer, QuestionType type, string guid, int stagedId, int gradeId, int subjectId, string name)
		{
			// The guid and file name are converted with DradarelStringConverter before sending;
			// the other values are passed through.
			var cmd = new CommandOfAddActivityQuestion
			{
				DeliveryParam = new CloudQuestionParams
				{
					RightAnswer = answer,
					QuestionType = type,
					TeacherId = App.UserConfigInfos().Id,

					Guid = DradarelStringConverter.GetUrlUtf8String(guid),
					FileName = DradarelStringConverter.GetUrlUtf8String(fileName),

					SchoolStageId = stagedId,
					GradeId = gradeId,
					SubjectId = subjectId,

					Name = name
				}
			};

			cmd.NotifyResult += AddActivityQuestion_NotifyResult;

			BusinessCommandManager.Start(cmd);
		}

		void AddActivityQuestion_NotifyResult(Command cmd)
		{
			if (_cancel)
			{
				OnUploadCompleted(UploadResultType.Cancel, "上传被取消");
				return;
			}

			if (cmd.LoadResult == LoadResult.Failed)
			{
				OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage());
				return;
			}

			CloudQuestionIdAndVersionModel model = (CloudQuestionIdAndVersionModel)cmd.Model;



			// The head of the queue is the question that was just added, because nothing changes
			// the list between posting the command and this handler.
			DradarelQuestion q = _needUploadQuestionInfoList[0].DradarelQuestion;

			SaveDradarelQuestionInfoVersion(q, (int)model.InfoVersion);

			// May swap q for the question returned by the library; the removal below still goes by
			// list index.
			MoveQuestionFromAssociateQuestionManager(ref q);

			//上传试题成功 删除试题 并继续循环
			_needUploadQuestionInfoList.Remove(_needUploadQuestionInfoList[0]);

			Upload(UploadPartType.UploadQuestion);


		}

		private void MoveQuestionFromAssociateQuestionManager(ref DradarelQuestion question)
		{
			string questionGuid = question.QuestionGuid();

			DradarelQuestionManager questionManager = App.LocalDradarelCourseManager().QuestionLibrary();
			if (questionManager == null)
			{
				return;
			}

			// Replaces the caller's reference only when the library returns a question. A null
			// result or a missing library leaves it unchanged.
			DradarelQuestion newQuestion = questionManager.MoveQuestionFromAssociateQuestionManager(questionGuid);

			if (newQuestion != null)
			{
				question = newQuestion;
			}
		}
		#endregion

		#region 上传试题信息
		/// <summary>
		/// 上传试题信息
		/// </summary>
		/// <param name="guid">试题guid</param>
		/// <param name="stagedId">学段id</param>
		/// <param name="gradeId">年级id</param>
		/// <param name="subjectId">学科id</param>
		/// <param name="name">试题名称</param>
		private void PostAddActivityQuestionInfoCommand(string guid, int stagedId, int gradeId, int subjectId, string name)
		{
			var cmd = new CommandOfAddActivityQuestionInfo
			{
				DeliveryParam = new CloudQuestionInfoParams
				{
					Guid = guid,
					TeacherId = App.UserConfigInfos().Id,
					SchoolStageId = stagedId,
					GradeId = gradeId,
					SubjectId = subjectId,
					Name = name
				}
			};

			cmd.NotifyResult += AddActivityQuestionInfo_NotifyResult;

			BusinessCommandManager.Start(cmd);
		}

		void AddActivityQuestionInfo_NotifyResult(Command cmd)
		{
			if (_cancel)
			{
				OnUploadCompleted(UploadResultType.Cancel, "上传被取消");
				return;
			}

			if (cmd.LoadResult == LoadResult.Failed)
			{
				OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage());
				return;
			}

			CloudQuestionIdAndVersionModel model = (CloudQuestionIdAndVersionModel)cmd.Model;

			//保存试题信息版本号
			DradarelQuestion q = _needUploadQuestionInfoList[0].DradarelQuestion;


			// Saving the cloud info version makes the next upload's comparison equal, so the
			// question is not queued again.
			SaveDradarelQuestionInfoVersion(q, (int)model.InfoVersion);

			//上传试题成功 删除试题 并继续循环
			_needUploadQuestionInfoList.Remove(_needUploadQuestionInfoList[0]);

			Upload(UploadPartType.UploadQuestion);
		}
		#endregion
		/// <summary>
		/// 获取作答信息
		/// </summary>
		/// <param name="activityId"></param>
		/// <param name="list"></param>
		private void PostCheckQuestionAnswerInfoCommand(int activityId, IList<string> list)
		{
			// The reply lists answer records for these sub-question guids. Their Version field
			// decides in SubmitAnswer which records have local answers sent.
			var cmd = new CommandOfGetActivityAnswerInfoByGuid
			{
				DeliveryParam = new CheckActivityAnswerInfoParams
				{
					ActivityId = activityId,
					GuidList = list
				}
			};

			cmd.NotifyResult += CheckQuestionAnswerInfo_NotifyResult;

			BusinessCommandManager.Start(cmd);
		}

		void CheckQuestionAnswerInfo_NotifyResult(Command cmd)
		{
			if (_cancel)
			{
				OnUploadCompleted(UploadResultType.Cancel, "上传被取消");
				return;
			}

			if (cmd.LoadResult == LoadResult.Failed)
			{

				OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage());
				return;
			}
			// Replaces any list left from an earlier run before SubmitAnswer consumes it.
			_activityAnswerInfoModelList = (IList<ActivityAnswerInfoModel>)cmd.Model;

			//获取作答信息之后 开始上传学生作答

			Upload(UploadPartType.SubmitAnswer);
		}

		/// <summary>
		/// 通过答题包guid获取云端答题包存储路径
		/// </summary>
		/// <param name="guid">答题包guid</param>
		/// <returns></returns>
		public string GetSourceUrlfileByAnswerpackageGuid(string guid)
		{
			try
			{
				// Dictionary.ContainsKey throws on a null guid. The catch logs that and returns an
				// empty string, which the caller treats as not yet uploaded.
				if (_answerPackageUploadRecordInfos.ContainsKey(guid))
				{
					string info = _answerPackageUploadRecordInfos[guid];
					return info;
				}
				return string.Empty;
			}
			catch (Exception ex)
			{
				LogHelper.WriteException(ex);
				return string.Empty;
			}
		}
		#region 上传答题包
		/// <summary>
		/// 上传答题包
		/// </summary>
		/// <param name="path"></param>
		private void PostUploadAnswerPackageCommand(string path)
		{
			var cmd = new CommandOfUploadAnswerpackage
			{
				DeliveryParam = path
			};
			cmd.NotifyResult += UploadAnswerPackage_NotifyResult;

			BusinessCommandManager.Start(cmd);
		}

		void UploadAnswerPackage_NotifyResult(Command cmd)
		{
			if (_cancel)
			{
				OnUploadCompleted(UploadResultType.Cancel, "上传被取消");
				return;
			}

			if (cmd.LoadResult == LoadResult.Failed)
			{

				OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage());
				return;
			}
			var model = (UploadCourseModel)cmd.Model;

			// _packageIndex still points at the entry whose package was just uploaded, because
			// nothing advances it until this handler.
			ActivityStudentAnswerInfo answerInfo = _activityQuestionAnswerInfo.StudentAnswerInfoList[_packageIndex];

			answerInfo.AnswerFileName = model.SourceFileUrl;

			// Records the URL so that later entries with the same package guid reuse it instead of
			// uploading again.
			_answerPackageUploadRecordInfos.Add(answerInfo.AnswerPackageGuid, model.SourceFileUrl);

			_packageIndex++;

			// Moves on to the next student entry of the same answer record.
			Upload(UploadPartType.UploadAnswerPackage);
		}

		#endregion

		private void PostAddStudentActivityAnswersCommand(ActivityAnswerListParams param)
		{
			var cmd = new CommandOfAddStudentActivityAnswers
			{
				DeliveryParam = param
			};
			// On success the handler drops the head answer record and returns to SubmitAnswer for
			// the next one.
			cmd.NotifyResult += AddStudentActivityAnswers_NotifyResult;

			BusinessCommandManager.Start(cmd);
		}

		void AddStudentActivityAnswers_NotifyResult(Command cmd)
		{
			if (_cancel)
			{
				OnUploadCompleted(UploadResultType.Cancel, "上传被取消");
				return;
			}

			if (cmd.LoadResult == LoadResult.Failed)
			{

				OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage());
				return;
			}

			//上传答题成功 删除数据并且继续循环
			_activityAnswerInfoModelList.Remove(_activityAnswerInfoModelList[0]);

			// Re-entering SubmitAnswer processes the next record, or moves on to the freeze step
			// once the list is empty.
			Upload(UploadPartType.SubmitAnswer);

		}

		private void PostUpdateActivityIsFreezeCommand(int activityId)
		{
			// The activity id is passed as a URI parameter.
			var cmd = new CommandOfUpdateActivityIsFreeze
			{
				UriParam = activityId
			};
			cmd.NotifyResult += UpdateActivityIsFreeze_NotifyResult;

			BusinessCommandManager.Start(cmd);
		}

		void UpdateActivityIsFreeze_NotifyResult(Command cmd)
		{
			if (_cancel)
			{
				OnUploadCompleted(UploadResultType.Cancel, "上传被取消");
				return;
			}

			if (cmd.LoadResult == LoadResult.Failed)
			{

				OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage());
				return;
			}

			// Freezing is the last cloud call; the Compeleted step only raises the final events.
			Upload(UploadPartType.Compeleted);
		}

		#endregion

		#endregion
	}
}
