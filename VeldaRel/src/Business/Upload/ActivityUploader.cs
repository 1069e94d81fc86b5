/*
 * Drives the upload of one local activity, its questions and its students' answers to the server
 * as a chain of steps. Upload(activity, classId) starts at the activity check. The private
 * Upload(type) raises the step's text and progress fraction, then runs that step's handler from
 * _actions. A handler either moves straight on to another step or starts a BusinessCommandManager
 * command, whose NotifyResult callback stores the reply in fields and picks the next step; these
 * fields carry state from one step to the next. Each callback reports Cancel after Cancel() was
 * called and Failed on a failed command; otherwise the chain goes on until the Compeleted step
 * raises UploadCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VeldaRel.Common.Config;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.CoursePublish;
using VeldaRel.Log;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Business.Upload
{
    /// <summary>
    /// Holds the state of one run in its fields. Each Upload call and each callback overwrites
    /// them, so two runs on one instance would share them.
    /// </summary>
    public class ActivityUploader
    {
        /// <summary>
        /// Activity being uploaded. Upload sets it, and most handlers read it.
        /// </summary>
        private DradarelActivity _activity;
        /// <summary>
        /// Class id sent with the add-activity request.
        /// </summary>
        private int _classId;
        /// <summary>
        /// Cancel sets it and Upload clears it. Only the command callbacks read it, so a cancel
        /// takes effect when the pending command returns. Steps that move on without a command do
        /// not check it.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// Maps each step to its handler. A step missing from this map, ProgressDict or DescDict
        /// throws inside the private Upload and ends the run as Failed.
        /// </summary>
        private readonly Dictionary<UploadActivityPartType, Action> _actions;

        /// <summary>
        /// Question guids still found in the local library; these are sent with the activity check.
        /// </summary>
        private IList<string> _validGuidList;
        /// <summary>
        /// Sub-questions keyed by guid, filled at the answer-check step. HandleSubmitAnswer looks
        /// up each answer info's Guid here.
        /// </summary>
        private Dictionary<string, SubmitQuestionActivity> _subQuestionDict;
        /// <summary>
        /// Server reply to the activity check. Its ActivityId, Version and QuestionGuidList decide
        /// which steps run.
        /// </summary>
        private CheckActivityInfoModel _checkActivityInfoModel;
        /// <summary>
        /// Server id of the activity. It comes from the activity check, is replaced by the
        /// add-activity reply, and is sent with the answer check, the answer submission and the
        /// freeze update.
        /// </summary>
        private int _activityId;
        /// <summary>
        /// Questions still to upload, used as a queue: each question step works on index 0 and
        /// removes that entry when it is done or skipped.
        /// </summary>
        private IList<UploadQuestionInfo> _needUploadQuestionInfoList;
        /// <summary>
        /// Answer data of the sub-question being submitted; the package loop walks its
        /// StudentAnswerInfoList.
        /// </summary>
        private ActivityQuestionAnswerInfo _activityQuestionAnswerInfo;
        /// <summary>
        /// Index in StudentAnswerInfoList of the next answer package. It is reset to 0 for each
        /// sub-question.
        /// </summary>
        private int _packageIndex;
        /// <summary>
        /// Set by GetValidQuestionGuidList when the question library is missing or any guid is not
        /// found in it.
        /// </summary>
        private bool _hasNullQuestion;
        /// <summary>
        /// Upload reply for the activity zip. Its SourceFileUrl becomes the FileName of the
        /// add-activity request.
        /// </summary>
        private UploadCourseModel _uploadCourseModel;
        /// <summary>
        /// Upload reply for the current question zip. Its SourceFileUrl becomes the FileName of the
        /// add-question request.
        /// </summary>
        private UploadCourseModel _uploadQuestionModel;
        /// <summary>
        /// Answer infos from the answer check, used as a queue. SubmitAnswer works on index 0, and
        /// the entry is removed when it is skipped or after its answers are added.
        /// </summary>
        private IList<ActivityAnswerInfoModel> _activityAnswerInfoModelList;
        //记录已经上传的活动作答的SourceFileUrl，避免重复上传
        private readonly Dictionary<string, string> _answerPackageUploadRecordInfos = new Dictionary<string, string>();

        /// <summary>
        /// Builds the step-to-handler map once per instance. The handlers are instance methods, so
        /// this map cannot be a static field like ProgressDict and DescDict.
        /// </summary>
        public ActivityUploader()
        {
            _actions = new Dictionary<UploadActivityPartType, Action>()
            {
                {UploadActivityPartType.CheckActivityInfo,  HandleCheckActivityInfo},
                {UploadActivityPartType.UploadActivityContent,  HandleUploadActivityContent},
                {UploadActivityPartType.AddActivityInfo,  HandleAddActivityInfo},
                {UploadActivityPartType.UploadQuestion,  HandleUploadQuestion},
                {UploadActivityPartType.AddQuestion,  HandleAddQuestion},
                {UploadActivityPartType.AddQuestionInfo,  HandleAddQuestionInfo},
                {UploadActivityPartType.CheckQuestionAnswerInfo,  HandleCheckQuestionAnswerInfo},
                {UploadActivityPartType.SubmitAnswer,  HandleSubmitAnswer},
                {UploadActivityPartType.UploadAnswerPackage,  HandleUploadAnswerPackage},
                {UploadActivityPartType.AddStudentActivityAnswers,  HandleAddStudentActivityAnswers},
                {UploadActivityPartType.UpdateActivityIsFreeze, HandleUpdateActivityIsFreeze},
                {UploadActivityPartType.Compeleted,  HandleCompeleted},
            };
        }

        /// <summary>
        /// Starts a run: clears any earlier cancel, stores the inputs and enters the first step.
        /// Other fields keep their values from an earlier run until the steps overwrite them. The
        /// outcome is reported through UploadCompleted, not returned.
        /// </summary>
        public void Upload(DradarelActivity activity, int classId)
        {
            _cancel = false;
            _classId = classId;
            _activity = activity;
            Upload(UploadActivityPartType.CheckActivityInfo);
        }

        /// <summary>
        /// Only sets the flag. The next command callback to run then reports Cancel instead of
        /// going on.
        /// </summary>
        public void Cancel()
        {
            _cancel = true;
        }

        public event UploadProgressEventHandle UploadProgress;
        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnUploadProgress(double progress)
        {
            UploadProgressEventHandle handle = UploadProgress;
            if (handle != null) handle(progress);
        }
        /// <summary>
        /// Looks up the fixed fraction for a step. For example, UploadAnswerPackage gives 0.6 and
        /// Compeleted gives 1.
        /// </summary>
        private void OnUploadProgress(UploadActivityPartType type)
        {
            double progress = ProgressDict[type];
            OnUploadProgress(progress);
        }

        public event UploadStepEventHandle UploadStep;
        /// <summary>
        /// Uses the same copy-then-invoke pattern as OnUploadProgress; step carries the text shown
        /// to the user.
        /// </summary>
        protected virtual void OnUploadStep(string step)
        {
            UploadStepEventHandle handle = UploadStep;
            if (handle != null) handle(step);
        }
        /// <summary>
        /// Maps a step to its text in DescDict.
        /// </summary>
        private void OnUploadStep(UploadActivityPartType type)
        {
            string step = DescDict[type];
            OnUploadStep(step);
        }

        public event Action<UploadActivityResultType, string> UploadCompleted;
        /// <summary>
        /// Last event of a run: action is Completed, Cancel or Failed, and errormessage holds the
        /// reason, empty on success.
        /// </summary>
        protected virtual void OnUploadCompleted(UploadActivityResultType action, string errormessage)
        {
            Action<UploadActivityResultType, string> handle = UploadCompleted;
            if (handle != null) handle(action, errormessage);
        }

        /// <summary>
        /// Stores on the local activity the version the server returned after the activity was
        /// added.
        /// </summary>
        private void SaveActivityVersion(int version)
        {
            _activity.SetVersion(version);
        }

        /// <summary>
        /// Stores the server's info version on the local question once the question is registered.
        /// </summary>
        private void SaveDradarelQuestionInfoVersion(DradarelQuestion dradarelQuestion, int version)
        {
            dradarelQuestion.SetMetadataVersion(version);
        }

        /// <summary>
        /// Keeps only the activity's question guids that the local library can still find, and sets
        /// _hasNullQuestion if any is missing. Example: for guids A, B, C with B deleted, it
        /// returns [A, C] and sets the flag. If the library itself is null, it returns an empty
        /// list and sets the flag.
        /// </summary>
        public IList<string> GetValidQuestionGuidList()
        {
            // Cleared first so that a result from an earlier call does not carry over.
            _hasNullQuestion = false;
            var questionGuidList = _activity.GetQuestionGuidList();

            var validQuestionGuidList = new List<string>();
            DradarelQuestionManager dradarelQuestionManager = App.LocalDradarelCourseManager().QuestionLibrary();

            if (dradarelQuestionManager == null)
            {
                _hasNullQuestion = true;
            }
            else
            {
                foreach (string item in questionGuidList)
                {
                    DradarelQuestion dradarelQuestion = dradarelQuestionManager.Find(item);
                    if (dradarelQuestion == null)
                    {
                        _hasNullQuestion = true;
                    }
                    else
                    {
                        validQuestionGuidList.Add(item);
                    }
                }
            }
            return validQuestionGuidList;
        }

        /// <summary>
        /// Asks the server what it holds for this activity guid and these question guids;
        /// GetActivityInfo_NotifyResult receives the reply.
        /// </summary>
        private void PostGetActivityInfoCommand(string guid, IList<string> questionGuidList)
        {
            var getActivityInfoCommand = new CommandOfGetActivityInfoByGuid
            {
                DeliveryParam = new CheckActivityInfoParams
                {
                    Guid = guid,
                    QuestionGuidList = questionGuidList,
                    TeacherId = UserConfigInfos.Instance().Id
                }
            };
            getActivityInfoCommand.NotifyResult += GetActivityInfo_NotifyResult;
            BusinessCommandManager.Start(getActivityInfoCommand);
        }
        /// <summary>
        /// Chooses the path after the activity check. If ActivityId is 0 or less, the server has no
        /// such activity and the content is uploaded. Otherwise ActivityHasChanged returns -1 for
        /// local changes, which uploads the content, or 0 for no changes, which goes straight to
        /// the answer check. Any other value asks the user whether to overwrite the server copy.
        /// </summary>
        private void GetActivityInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadActivityResultType.Cancel, "上传被取消");
            }
            else if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                OnUploadCompleted(UploadActivityResultType.Failed, cmd.GetErrorMessage());
            }
            else
            {

                _checkActivityInfoModel = (CheckActivityInfoModel)cmd.Model;
                _activityId = _checkActivityInfoModel.ActivityId;

                // Built before the branch from the question guids in the server reply, so the
                // queue is ready on every path that later reaches UploadQuestion.
                _needUploadQuestionInfoList = _activity.GetNeedUploadQuestionList(_checkActivityInfoModel.QuestionGuidList);

                if (_checkActivityInfoModel.ActivityId > 0)
                {
                    int hasChanged = _activity.ActivityHasChanged(_checkActivityInfoModel);
                    if (hasChanged == -1)  //活动内容有修改，上传活动
                    {
                        Upload(UploadActivityPartType.UploadActivityContent);
                    }
                    else if (hasChanged == 0) //活动内容无修改，检查答案信息
                    {
                        Upload(UploadActivityPartType.CheckQuestionAnswerInfo);
                    }
                    else
                    {
                        // Reads Application.Current.MainWindow and blocks on a modal dialog, so
                        // this callback has to run on the UI thread.
                        MessageBoxResult result =
                            MessageBox.Show(Application.Current.MainWindow, "云端已存在该活动，是否需要覆盖上传？", "提示", MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.Yes)
                        {
                            Upload(UploadActivityPartType.UploadActivityContent);
                        }
                        else
                        {
                            OnUploadCompleted(UploadActivityResultType.Cancel, "上传被取消");
                        }
                    }
                }
                else    //活动不存在，上传活动
                {
                    Upload(UploadActivityPartType.UploadActivityContent);
                }
            }
        }


        /// <summary>
        /// Returns the server URL already recorded in this run for an answer package guid, or an
        /// empty string if there is none. Any exception, such as the dictionary rejecting a null
        /// guid, is logged and also gives an empty string.
        /// </summary>
        public string GetSourceUrlfileByAnswerpackageGuid(string guid)
        {
            try
            {
                if (_answerPackageUploadRecordInfos.ContainsKey(guid))
                {
                    return _answerPackageUploadRecordInfos[guid];
                }
                return string.Empty;
            }
            catch (Exception exception)
            {
                LogHelper.WriteException(exception);
                return string.Empty;
            }
        }

        /// <summary>
        /// Single entry point for every step: it raises the step's text and progress, then runs its
        /// handler. The catch covers the handler and any steps it enters directly, turning an
        /// exception into a Failed result with a fixed message. Code in a command callback that
        /// runs before it calls Upload is outside this catch.
        /// </summary>
        private void Upload(UploadActivityPartType type)
        {
            try
            {
                OnUploadStep(type);
                OnUploadProgress(type);
                _actions[type]();
            }
            catch (Exception exception)
            {
                LogHelper.WriteException(exception);
                OnUploadCompleted(UploadActivityResultType.Failed, "上传过程中出现异常");
            }
        }

        /// <summary>
        /// First step. It clears the answer-package URL record so reuse stays within one run, and
        /// filters the question guids. If local questions were deleted, the user can stop here. It
        /// then posts the activity check with only the valid guids.
        /// </summary>
        private void HandleCheckActivityInfo()
        {
            _answerPackageUploadRecordInfos.Clear();
            OnUploadStep(UploadActivityPartType.CheckActivityInfo);

            var guid = _activity.Guid();
            _validGuidList = GetValidQuestionGuidList();
            if (_hasNullQuestion)
            {
                MessageBoxResult result = MessageBox.Show(Application.Current.MainWindow, "包含的本地试题已经被删除！\n是否仍然上传？", "提示", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    OnUploadCompleted(UploadActivityResultType.Cancel, "");
                    return;
                }
            }
            PostGetActivityInfoCommand(guid, _validGuidList);
        }

        /// <summary>
        /// Skips the content upload when the server already has this version. With server Version 3
        /// and local version 3 it goes to UploadQuestion; a server Version of 0 always leads to an
        /// upload. When the upload is skipped, AddActivityInfo does not run and _uploadCourseModel
        /// is not refreshed.
        /// </summary>
        private void HandleUploadActivityContent()
        {
            int version = _activity.Version();
            if (_checkActivityInfoModel.Version != 0 && _checkActivityInfoModel.Version == version)
            {
                Upload(UploadActivityPartType.UploadQuestion);
            }
            else
            {
                OnUploadStep(UploadActivityPartType.UploadActivityContent);
                OnUploadProgress(UploadActivityPartType.UploadActivityContent);
                // Uploads the activity zip; UploadActivityFile_NotifyResult then enters
                // AddActivityInfo.
                PostUploadActivityCommand(_activity.ZipFile());
            }
        }
        /// <summary>
        /// Registers the uploaded activity with the server. The request uses the file URL from the
        /// content upload, the class, the subject of the course category, the sub-activity count,
        /// and the answered and correct rates converted to decimal. AddActivity_NotifyResult
        /// receives the reply.
        /// </summary>
        private void HandleAddActivityInfo()
        {
            var name = _activity.Name();
            var guid = _activity.Guid();
            ActivityQuestionStatBaseModel baseModel = _activity.StatBase();
            DradarelCourseCategory category =
                new DradarelCourseCategory();
            DradarelCourseCategoryName categoryName = new DradarelCourseCategoryName();
            // CourseCategory fills both objects passed by ref; only category.Subject is used here.
            _activity.CourseCategory(ref category, ref categoryName);
            var questionCount = _activity.SubactivityCount();
            PostAddActivityCommand(name, _classId, category.Subject, questionCount, _uploadCourseModel.SourceFileUrl,
                guid, Convert.ToDecimal(baseModel.answered_rate), Convert.ToDecimal(baseModel.correct_rate));
        }

        /// <summary>
        /// Loop over the question queue. For the head question, a full-info question of app type
        /// has its zip uploaded and then goes to AddQuestion; any other question goes only to
        /// AddQuestionInfo. An empty or null queue ends the loop and moves to the answer check.
        /// </summary>
        private void HandleUploadQuestion()
        {
            if (_needUploadQuestionInfoList != null && _needUploadQuestionInfoList.Count > 0)
            {
                var dradarelQuestionInfo = _needUploadQuestionInfoList[0];
                var allInfo = dradarelQuestionInfo.AllInfo;
                DradarelQuestion dradarelQuestion = dradarelQuestionInfo.DradarelQuestion;
                if (allInfo && dradarelQuestion.IsAppQuestionType())
                {
                    var path = dradarelQuestion.QuestionZipFile();
                    PostUploadQuestionCommand(path);
                }
                else
                {
                    Upload(UploadActivityPartType.AddQuestionInfo);
                }
            }
            else
            {
                Upload(UploadActivityPartType.CheckQuestionAnswerInfo);
            }
        }
        /// <summary>
        /// Adds the uploaded question on the server using its first sub-question's objective answer
        /// (narrowed to short), type and guid, plus the question's category and name. A question
        /// that reports no sub-questions is logged, dropped from the queue, and skipped without
        /// being added.
        /// </summary>
        private void HandleAddQuestion()
        {
            var dradarelQuestion = _needUploadQuestionInfoList[0].DradarelQuestion;
            var subcount = dradarelQuestion.GetSubQuestionCount();
            if (subcount <= 0)
            {
                LogHelper.Write(string.Format("试题的SubQuestionCount==0,guid:{0},type:{1}", dradarelQuestion.QuestionGuid(), dradarelQuestion.Type()));
                _needUploadQuestionInfoList.Remove(_needUploadQuestionInfoList[0]);
                Upload(UploadActivityPartType.UploadQuestion);
                return;
            }
            DradarelSubQuestionInfo subQuestionInfo = dradarelQuestion.GetSubQuestionInfo(0);
            DradarelCourseCategory category = dradarelQuestion.Category();
            var name = dradarelQuestion.Name();
            // Guid and file URL pass through GetUrlUtf8String before sending; the
            // add-question-info request sends its guid unchanged.
            PostAddActivityQuestionCommand(_uploadQuestionModel.SourceFileUrl, (short)subQuestionInfo.objective_answer,
                subQuestionInfo.type, subQuestionInfo.guid, category.StudyStage, category.Grade, category.Subject, name);
        }

        /// <summary>
        /// Path for questions that are not uploaded as zips: it sends only the question guid,
        /// category and name.
        /// </summary>
        private void HandleAddQuestionInfo()
        {
            var dradarelQuestion = _needUploadQuestionInfoList[0].DradarelQuestion;
            var questionGuid = dradarelQuestion.QuestionGuid();
            DradarelCourseCategory category = dradarelQuestion.Category();
            var name = dradarelQuestion.Name();
            PostAddActivityQuestionInfoCommand(questionGuid, category.StudyStage, category.Grade, category.Subject, name);
        }

        /// <summary>
        /// Builds the sub-question map and asks the server about answers for the activity id and
        /// those sub-question guids. The list in the reply drives the SubmitAnswer loop.
        /// </summary>
        private void HandleCheckQuestionAnswerInfo()
        {
            _subQuestionDict = _activity.GetValidSubQuestionGuidList();
            var list = _subQuestionDict.Select(t => t.Value.SubQuestion.QuestionGuid()).ToList();
            PostCheckQuestionAnswerInfoCommand(_activityId, list);
        }

        /// <summary>
        /// Loop over the answer infos from the server. An empty or null list ends the loop and
        /// moves to the freeze update. A head entry with a non-zero Version is dropped without
        /// uploading. For a zero Version, it looks up the sub-question by guid, gathers its answer
        /// data and starts the package loop at index 0.
        /// </summary>
        private void HandleSubmitAnswer()
        {
            if (_activityAnswerInfoModelList == null || _activityAnswerInfoModelList.Count == 0)
            {
                Upload(UploadActivityPartType.UpdateActivityIsFreeze);
                return;
            }
            var info = _activityAnswerInfoModelList[0];
            if (info.Version != 0)
            {
                OnUploadStep(UploadActivityPartType.SubmitAnswer);
                OnUploadProgress(UploadActivityPartType.SubmitAnswer);
                _activityAnswerInfoModelList.Remove(info);
                Upload(UploadActivityPartType.SubmitAnswer);
                return;
            }
            try
            {
                string guid = info.Guid;
                // A guid missing from _subQuestionDict throws KeyNotFoundException, which the
                // local catch reports as Failed.
                SubmitQuestionActivity submitQuestionActivity = _subQuestionDict[guid];
                DradarelSubQuestion subQuestion = submitQuestionActivity.SubQuestion;
                _activityQuestionAnswerInfo = subQuestion.GetActivityQuestionAnswerInfo(submitQuestionActivity.SubActivity);
                if (_activityQuestionAnswerInfo == null)
                {
                    OnUploadCompleted(UploadActivityResultType.Failed, string.Format("查找不到对应{0}的子活动", guid));
                    return;
                }
                _packageIndex = 0;
                Upload(UploadActivityPartType.UploadAnswerPackage);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
                OnUploadCompleted(UploadActivityResultType.Failed, "上传过程中出现异常");
            }
        }

        /// <summary>
        /// Loop over the student answers of one sub-question. With no answers, or once the index
        /// passes the end, it moves to AddStudentActivityAnswers. If a package guid has no URL
        /// recorded in this run and has a local path, the package is uploaded. Otherwise the
        /// recorded URL, which may be empty, is written to AnswerFileName and the next index is
        /// tried.
        /// </summary>
        private void HandleUploadAnswerPackage()
        {
            if (_activityQuestionAnswerInfo?.StudentAnswerInfoList == null || _activityQuestionAnswerInfo.StudentAnswerInfoList.Count == 0 || _packageIndex >= _activityQuestionAnswerInfo.StudentAnswerInfoList.Count)
            {
                OnUploadStep(UploadActivityPartType.AddStudentActivityAnswers);
                OnUploadProgress(UploadActivityPartType.AddStudentActivityAnswers);
                Upload(UploadActivityPartType.AddStudentActivityAnswers);
                return;
            }
            var activityStudentAnswerInfo = _activityQuestionAnswerInfo.StudentAnswerInfoList[_packageIndex];
            string uploadRecordUrl = GetSourceUrlfileByAnswerpackageGuid(activityStudentAnswerInfo.AnswerPackageGuid);
            // Example: two students share AnswerPackageGuid G. The first uploads, and the callback
            // records G's URL. The second finds that URL and reuses it without uploading again.
            if (string.IsNullOrWhiteSpace(uploadRecordUrl) && !string.IsNullOrWhiteSpace(activityStudentAnswerInfo.AnswerPackagePath))
            {
                PostUploadAnswerPackageCommand(activityStudentAnswerInfo.AnswerPackagePath);
            }
            else
            {
                activityStudentAnswerInfo.AnswerFileName = uploadRecordUrl;
                _packageIndex++;
                Upload(UploadActivityPartType.UploadAnswerPackage);
            }
        }

        /// <summary>
        /// Converts the gathered answers, including their AnswerFileName values, into the request
        /// for this activity id. The callback then removes the head answer info and returns to
        /// SubmitAnswer.
        /// </summary>
        private void HandleAddStudentActivityAnswers()
        {
            ActivityAnswerListParams param = _activityQuestionAnswerInfo.ConverterTo(_activityId);
            PostAddStudentActivityAnswersCommand(param);
        }

        /// <summary>
        /// Last server call, made once every answer info has been handled.
        /// </summary>
        private void HandleUpdateActivityIsFreeze()
        {
            PostUpdateActivityIsFreezeCommand(_activityId);
        }

        /// <summary>
        /// Reports success with an empty message.
        /// </summary>
        private void HandleCompeleted()
        {
            OnUploadCompleted(UploadActivityResultType.Completed, string.Empty);
        }

        private void PostUploadActivityCommand(string path)
        {
            CommandOfUploadActivityFile command = new CommandOfUploadActivityFile();
            command.DeliveryParam = path;
            command.NotifyResult += UploadActivityFile_NotifyResult;
            BusinessCommandManager.Start(command);
        }
        /// <summary>
        /// On success, keeps the upload reply for AddActivityInfo. Here a null model also counts as
        /// a failure.
        /// </summary>
        private void UploadActivityFile_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadActivityResultType.Cancel, "上传被取消");
            }
            else if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                OnUploadCompleted(UploadActivityResultType.Failed, cmd.GetErrorMessage());
            }
            else
            {
                _uploadCourseModel = (UploadCourseModel)cmd.Model;
                Upload(UploadActivityPartType.AddActivityInfo);
            }
        }

        private void PostAddActivityCommand(string name, int classId, int subjectId, int questionCount, string fileName, string guid, decimal answerRate, decimal correctRate)
        {
            var arg = new ActivityInfoParams
            {
                Guid = guid,
                FileName = fileName,
                Name = name,
                ClassId = classId,
                SubjectId = subjectId,
                QuestionCount = questionCount,
                AnswerRate = answerRate,
                CorrectRate = correctRate,
                AccountId = UserConfigInfos.Instance().Id,
                TypeCode = 1
            };
            CommandOfAddActivity command = new CommandOfAddActivity();
            command.DeliveryParam = arg;
            command.NotifyResult += AddActivity_NotifyResult;
            BusinessCommandManager.Start(command);
        }
        /// <summary>
        /// Takes the new server activity id and version, stores the version locally, then starts
        /// the question loop.
        /// </summary>
        private void AddActivity_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadActivityResultType.Cancel, "上传被取消");
            }
            else if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                OnUploadCompleted(UploadActivityResultType.Failed, cmd.GetErrorMessage());
            }
            else
            {
                var model = (AcitivtyIdAndVersionModel)cmd.Model;
                _activityId = model.Id;
                SaveActivityVersion((int)model.Version);
                Upload(UploadActivityPartType.UploadQuestion);
            }
        }

        private void PostUploadQuestionCommand(string path)
        {
            CommandOfUploadQuestion command = new CommandOfUploadQuestion();
            command.DeliveryParam = path;
            command.NotifyResult += UploadQuestion_NotifyResult;
            BusinessCommandManager.Start(command);
        }
        /// <summary>
        /// Stores the question upload reply; AddQuestion sends its URL.
        /// </summary>
        private void UploadQuestion_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadActivityResultType.Cancel, "上传被取消");
            }
            else if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadActivityResultType.Failed, cmd.GetErrorMessage());
            }
            else
            {
                _uploadQuestionModel = (UploadCourseModel)cmd.Model;
                Upload(UploadActivityPartType.AddQuestion);
            }
        }

        private void PostAddActivityQuestionCommand(string fileName, short answer, QuestionType type, string guid, int stagedId, int gradeId, int subjectId, string name)
        {
            var param = new CloudQuestionParams
            {
                RightAnswer = answer,
                QuestionType = type,
                TeacherId = UserConfigInfos.Instance().Id,
                Guid = DradarelStringConverter.GetUrlUtf8String(guid),
                FileName = DradarelStringConverter.GetUrlUtf8String(fileName),
                SchoolStageId = stagedId,
                GradeId = gradeId,
                SubjectId = subjectId,
                Name = name
            };
            CommandOfAddActivityQuestion command = new CommandOfAddActivityQuestion();
            command.DeliveryParam = param;
            command.NotifyResult += AddActivityQuestion_NotifyResult;
            BusinessCommandManager.Start(command);
        }
        /// <summary>
        /// After a question is added, saves its info version and asks the library to move it out of
        /// its associate manager. It then drops the question from the queue and continues the loop.
        /// </summary>
        private void AddActivityQuestion_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadActivityResultType.Cancel, "上传被取消");
            }
            else if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadActivityResultType.Failed, cmd.GetErrorMessage());
            }
            else
            {
                var model = (CloudQuestionIdAndVersionModel)cmd.Model;
                DradarelQuestion question = _needUploadQuestionInfoList[0].DradarelQuestion;
                SaveDradarelQuestionInfoVersion(question, (int)model.InfoVersion);
                MoveQuestionFromAssociateQuestionManager(ref question);
                _needUploadQuestionInfoList.Remove(_needUploadQuestionInfoList[0]);
                Upload(UploadActivityPartType.UploadQuestion);
            }

        }

        /// <summary>
        /// Asks the local library to move the question with this guid out of its associate manager;
        /// nothing happens if the library is missing. If the move returns a question, the caller's
        /// variable is pointed at it.
        /// </summary>
        private void MoveQuestionFromAssociateQuestionManager(ref DradarelQuestion question)
        {
            string guid = question.QuestionGuid();
            DradarelQuestionManager dradarelQuestionManager = App.LocalDradarelCourseManager().QuestionLibrary();
            if (dradarelQuestionManager == null)
            {
                return;
            }
            DradarelQuestion realQuestion = dradarelQuestionManager.MoveQuestionFromAssociateQuestionManager(guid);
            if (realQuestion != null)
            {
                question = realQuestion;
            }
        }

        private void PostAddActivityQuestionInfoCommand(string guid, int stagedId, int gradeId, int subjectId, string name)
        {
            var param = new CloudQuestionInfoParams
            {
                Guid = guid,
                TeacherId = UserConfigInfos.Instance().Id,
                SchoolStageId = stagedId,
                GradeId = gradeId,
                SubjectId = subjectId,
                Name = name
            };
            CommandOfAddActivityQuestionInfo command = new CommandOfAddActivityQuestionInfo { DeliveryParam = param };
            command.NotifyResult += AddActivityQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(command);
        }
        /// <summary>
        /// Completes the add-question-info path: saves the info version, drops the head question
        /// and continues the loop, without the associate-manager move.
        /// </summary>
        private void AddActivityQuestionInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadActivityResultType.Cancel, "上传被取消");
            }
            else if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadActivityResultType.Failed, cmd.GetErrorMessage());
            }
            else
            {
                var model = (CloudQuestionIdAndVersionModel)cmd.Model;
                var question = _needUploadQuestionInfoList[0].DradarelQuestion;
                SaveDradarelQuestionInfoVersion(question, (int)model.InfoVersion);
                _needUploadQuestionInfoList.Remove(_needUploadQuestionInfoList[0]);
                Upload(UploadActivityPartType.UploadQuestion);
            }
        }

        /// <summary>
        /// CheckQuestionAnswerInfo_NotifyResult reads the reply as a list of answer infos.
        /// </summary>
        private void PostCheckQuestionAnswerInfoCommand(int activityId, IList<string> list)
        {
            var getActivityAnswerInfoCommand = new CommandOfGetActivityAnswerInfoByGuid();
            getActivityAnswerInfoCommand.DeliveryParam = new CheckActivityAnswerInfoParams
            {
                ActivityId = activityId,
                GuidList = list
            };
            getActivityAnswerInfoCommand.NotifyResult += CheckQuestionAnswerInfo_NotifyResult;
            BusinessCommandManager.Start(getActivityAnswerInfoCommand);
        }
        /// <summary>
        /// Casts the reply to the answer info list. A null model leaves the list null, which
        /// SubmitAnswer treats as nothing to submit.
        /// </summary>
        private void CheckQuestionAnswerInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadActivityResultType.Cancel, "上传被取消");
            }
            else if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadActivityResultType.Failed, cmd.GetErrorMessage());
            }
            else
            {
                _activityAnswerInfoModelList = (IList<ActivityAnswerInfoModel>)cmd.Model;
                Upload(UploadActivityPartType.SubmitAnswer);
            }
        }


        private void PostUploadAnswerPackageCommand(string path)
        {
            CommandOfUploadAnswerpackage command = new CommandOfUploadAnswerpackage();
            command.DeliveryParam = path;
            command.NotifyResult += UploadAnswerPackage_NotifyResult;
            BusinessCommandManager.Start(command);
        }
        /// <summary>
        /// Writes the returned URL on the current student answer, records it under the package guid
        /// for reuse later in the run, and moves to the next index.
        /// </summary>
        private void UploadAnswerPackage_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadActivityResultType.Cancel, "上传被取消");
            }
            else if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadActivityResultType.Failed, cmd.GetErrorMessage());
            }
            else
            {
                var model = (UploadCourseModel)cmd.Model;
                var info = _activityQuestionAnswerInfo.StudentAnswerInfoList[_packageIndex];
                info.AnswerFileName = model.SourceFileUrl;
                _answerPackageUploadRecordInfos.Add(info.AnswerPackageGuid, model.SourceFileUrl);
                _packageIndex++;
                Upload(UploadActivityPartType.UploadAnswerPackage);
            }
        }

        private void PostAddStudentActivityAnswersCommand(ActivityAnswerListParams param)
        {
            var command = new CommandOfAddStudentActivityAnswers();
            command.DeliveryParam = param;
            command.NotifyResult += AddStudentActivityAnswers_NotifyResult;
            BusinessCommandManager.Start(command);
        }
        /// <summary>
        /// The head answer info's answers are now stored, so it is removed and the next one is
        /// taken.
        /// </summary>
        private void AddStudentActivityAnswers_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadActivityResultType.Cancel, "上传被取消");
            }
            else if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadActivityResultType.Failed, cmd.GetErrorMessage());
            }
            else
            {
                _activityAnswerInfoModelList.Remove(_activityAnswerInfoModelList[0]);
                Upload(UploadActivityPartType.SubmitAnswer);
            }
        }

        /// <summary>
        /// The activity id goes in UriParam; this request sets no DeliveryParam.
        /// </summary>
        private void PostUpdateActivityIsFreezeCommand(int activityId)
        {
            var command = new CommandOfUpdateActivityIsFreeze
            {
                UriParam = activityId
            };
            command.NotifyResult += UpdateActivityIsFreeze_NotifyResult;
            BusinessCommandManager.Start(command);
        }
        /// <summary>
        /// On success, moves to the Compeleted step, which raises UploadCompleted.
        /// </summary>
        private void UpdateActivityIsFreeze_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadActivityResultType.Cancel, "上传被取消");
            }
            else if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadActivityResultType.Failed, cmd.GetErrorMessage());
            }
            else
            {
                Upload(UploadActivityPartType.Compeleted);
            }
        }

        /// <summary>
        /// Fixed progress per step from 0 to 1, in the order of the normal path. AddQuestion and
        /// AddQuestionInfo share 0.3, and each question passes through only one of them. Loops
        /// re-enter a step and repeat its value, so progress stays the same while they run.
        /// </summary>
        private static readonly Dictionary<UploadActivityPartType, double> ProgressDict = new Dictionary<UploadActivityPartType, double>()
        {
            {UploadActivityPartType.CheckActivityInfo,  0},
            {UploadActivityPartType.UploadActivityContent,  0.1},
            {UploadActivityPartType.AddActivityInfo,  0.15},
            {UploadActivityPartType.UploadQuestion,  0.2},
            {UploadActivityPartType.AddQuestion,  0.3},
            {UploadActivityPartType.AddQuestionInfo,  0.3},
            {UploadActivityPartType.CheckQuestionAnswerInfo,  0.4},
            {UploadActivityPartType.SubmitAnswer,  0.5},
            {UploadActivityPartType.UploadAnswerPackage,  0.6},
            {UploadActivityPartType.AddStudentActivityAnswers,  0.8},
            {UploadActivityPartType.UpdateActivityIsFreeze,  0.9},
            {UploadActivityPartType.Compeleted,  1}
        };

        /// <summary>
        /// Step texts shown to the user through UploadStep; every step in _actions needs an entry
        /// here.
        /// </summary>
        private static readonly Dictionary<UploadActivityPartType, string> DescDict = new Dictionary<UploadActivityPartType, string>()
        {
            {UploadActivityPartType.CheckActivityInfo, "正在检查活动信息..."},
            {UploadActivityPartType.UploadActivityContent, "正在上传活动..."},
            {UploadActivityPartType.AddActivityInfo, "上传活动完成，正在写入数据库..."},
            {UploadActivityPartType.UploadQuestion, "正在上传试题..."},
            {UploadActivityPartType.AddQuestion, "上传试题完成，正在写入试题信息..."},
            {UploadActivityPartType.AddQuestionInfo, "正在写入试题信息..."},
            {UploadActivityPartType.CheckQuestionAnswerInfo, "正在检查作答信息..."},
            {UploadActivityPartType.SubmitAnswer, "正在准备提交作答信息..."},
            {UploadActivityPartType.UploadAnswerPackage, "正在上传答题包..."},
            {UploadActivityPartType.AddStudentActivityAnswers, "正在提交作答信息..."},
            {UploadActivityPartType.UpdateActivityIsFreeze, "更新活动冻结状态"},
            {UploadActivityPartType.Compeleted, "完成上传"},
        };
    }
}
