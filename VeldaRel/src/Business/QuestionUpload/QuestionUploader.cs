/*
 * Uploads a question to the cloud as a chain of state objects that QuestionUploader drives. Upload
 * stores the question and enters the check state. Each state's Do posts a command and, from its
 * result callback, either passes the next state to Changed or ends the run through Notify, which
 * raises UploadCompleted. One path is check, then upload, then add-info or add-question, then
 * completed; another is check straight to completed when the cloud copy has the same version. The
 * add-question step reads the upload model that the upload step stored with Set.
 */
using System;
using System.Windows;
using VeldaRel.Business.CoursePublish;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Cmd;
using VeldaRel.Bridger;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.QuestionUpload
{
    /// <summary>
    /// Used for questions that are not app question types, which skip the file upload. It only
    /// registers the question's metadata in the cloud before completing.
    /// </summary>
    public class AddQuestionInfoState : IQuestionUploaderState
    {
        public QuestionUploadState Status
        {
            get { return QuestionUploadState.CheckInfo; }
        }
        public double Progress
        {
            get { return 0.6; }
        }
        public string Step
        {
            get { return "正在添加测验题信息"; }
        }
        private QuestionUploader _uploader;
        public void Do(QuestionUploader uploader)
        {
            _uploader = uploader;

            var question = _uploader.DradarelQuestion;
            string guid = question.QuestionGuid();
            var category = question.Category();
            string name = question.Name();

            PostAddCloudQuestionInfoCommand(guid, category.StudyStage, category.Grade, category.Subject, name);
        }

        private void PostAddCloudQuestionInfoCommand(string guid, int stagedId, int gradeId, int subjectId, string name)
        {
            var cmd = new CommandOfAddCloudQuestionInfo
            {
                DeliveryParam = new Business.Params.CloudQuestionInfoParams
                {
                    Guid = guid,
                    TeacherId = Common.Config.UserConfigInfos.Instance().Id,

                    SchoolStageId = stagedId,
                    GradeId = gradeId,
                    SubjectId = subjectId,

                    Name = name
                }
            };
            cmd.Do(CommandManagerType.Business, AddCloudQuestionInfo_NotifyResult);
        }

        /// <summary>
        /// A failed command ends the run with the server's error message; any other result moves on
        /// to completion.
        /// </summary>
        private void AddCloudQuestionInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                _uploader.Notify(UploadQuestionResultType.Failed, cmd.GetErrorMessage());
                return;
            }

            _uploader.Changed(new CompeletedQuetionState());
        }
    }
    /// <summary>
    /// Used after the question zip was uploaded. It registers the uploaded file and the answer data
    /// with the cloud, then records the returned version locally.
    /// </summary>
    public class AddQuestionState : IQuestionUploaderState
    {
        public QuestionUploadState Status
        {
            get { return QuestionUploadState.CheckInfo; }
        }
        public double Progress
        {
            get { return 0.6; }
        }
        public string Step
        {
            get { return "正在添加测验题信息"; }
        }
        private QuestionUploader _uploader;
        public void Do(QuestionUploader uploader)
        {
            _uploader = uploader;

            var subCount = uploader.DradarelQuestion.GetSubQuestionCount();
            // Only the first sub-question supplies the answer, type and guid sent to the cloud.
            DradarelSubQuestionInfo info = uploader.DradarelQuestion.GetSubQuestionInfo(0);

            var category = uploader.DradarelQuestion.Category();

            // QuestionSourceFileUrl reads the model set by UploadQuestionState, so this state must
            // only follow a successful upload.
            PostAddCloudQuestionCommand(uploader.QuestionSourceFileUrl(),
                                        (short)info.objective_answer,
                                        info.type,
                                        info.guid,
                                        category.StudyStage, category.Grade, category.Subject,
                                        uploader.DradarelQuestion.Name());
        }

        private void PostAddCloudQuestionCommand(string fileName, short answer, Business.Enum.QuestionType type, 
                                                 string guid, int stagedId, int gradeId, int subjectId, string name)
        {
            var cmd = new CommandOfAddCloudQuestion
                      {
                          DeliveryParam = new Business.Params.CloudQuestionParams
                          {
                              RightAnswer = answer,
                              QuestionType = type,
                              TeacherId = Common.Config.UserConfigInfos.Instance().Id,
                              Guid = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(guid),
                              FileName = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(fileName),
                              SchoolStageId = stagedId,
                              GradeId = gradeId,
                              SubjectId = subjectId,
                              Name = name
                          }
                      };
            cmd.Do(CommandManagerType.Business, AddCloudQuestion_NotifyResult);
        }

        private void AddCloudQuestion_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                _uploader.Notify(UploadQuestionResultType.Failed, cmd.GetErrorMessage());
                return;
            }

            CloudQuestionIdAndVersionModel model = (CloudQuestionIdAndVersionModel) cmd.Model;
            // Storing the cloud's InfoVersion as the local metadata version lets a later
            // CheckQuestionInfoState see the two as equal and skip re-uploading.
            SaveDradarelQuestionInfoVersion(_uploader.DradarelQuestion, (int)model.InfoVersion);

            MoveQuestionFromAssociateQuestionManager(_uploader.DradarelQuestion);

            _uploader.Changed(new CompeletedQuetionState());
        }

        private void SaveDradarelQuestionInfoVersion(DradarelQuestion dradarelQuestion, int version)
        {
            dradarelQuestion.SetMetadataVersion(version);
        }


        /// <summary>
        /// Asks the local course manager's question library to move the question with this guid out
        /// of its associate manager. Nothing is done when no library is available.
        /// </summary>
        private void MoveQuestionFromAssociateQuestionManager(DradarelQuestion question)
        {
            string questionGuid = question.QuestionGuid();
            var assocManager = App.LocalDradarelCourseManager().QuestionLibrary();
            if (assocManager == null)
                return;

            var newQuestion = assocManager.MoveQuestionFromAssociateQuestionManager(questionGuid);
            if (newQuestion != null)
                question = newQuestion;
        }
    }
    /// <summary>
    /// First state of every run. It asks the cloud whether a question with this guid already exists
    /// for the current teacher and chooses the next step from the answer.
    /// </summary>
    public class CheckQuestionInfoState : IQuestionUploaderState
    {
        public QuestionUploadState Status
        {
            get { return QuestionUploadState.CheckInfo; }
        }
        public double Progress
        {
            get { return 0.0; }
        }
        public string Step
        {
            get { return "正在检查测验题信息"; }
        }

        private QuestionUploader _uploader;
        public void Do(QuestionUploader uploader)
        {
            _uploader = uploader;

            var guid = uploader.DradarelQuestion.QuestionGuid();

            PostGetQuestionInfoCommand(guid);
        }

        private QuestionVersionInfoModel _versionInfoModel;
        private void PostGetQuestionInfoCommand(string guid)
        {
            var cmd = new CommandOfGetCloudQuestionInfoByGuid
            {
                DeliveryParam = new Business.Params.CheckCloudQuestionInfoParam
                {
                    Guid = guid,
                    TeacherId = Common.Config.UserConfigInfos.Instance().Id
                }
            };
            cmd.Do(CommandManagerType.Business, GetCourseInfo_NotifyResult);
        }

        private void GetCourseInfo_NotifyResult(Command cmd)
        {
            // A missing model is treated as a failure too, because the cast below needs it.
            if (cmd.LoadResult == LoadResult.Failed ||
                cmd.Model == null)
            {
                _uploader.Notify(UploadQuestionResultType.Failed, cmd.GetErrorMessage());
                return;
            }

            _versionInfoModel = (QuestionVersionInfoModel)cmd.Model;
            // A positive QuestionId means the cloud already holds this question.
            if (_versionInfoModel.QuestionId > 0) // 云端有该试卷
            {
                // 云课件已经更新
                if (QuestionHasChanged(_versionInfoModel))
                {
                    // The modal prompt holds this callback until the user answers. Any answer but
                    // Yes ends the run as cancelled.
                    if (MessageBox.Show(Application.Current.MainWindow, "云端已存在该试题，是否需要覆盖上传？", "提示",
                            MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        _uploader.Notify(UploadQuestionResultType.Cancel, "上传被取消");
                        return;
                    }
                    _uploader.Changed(new UploadQuestionState());
                }
                else
                {
                    _uploader.Changed(new CompeletedQuetionState());
                }
            }
            else // 云端没有该课件
            {
                _uploader.Changed(new UploadQuestionState());
            }
        }

        /// <summary>
        /// Compares the cloud's InfoVersion with the local metadata version. For example, cloud 3
        /// and local 2 count as changed and lead to the overwrite prompt, while 3 and 3 go straight
        /// to completion.
        /// </summary>
        private bool QuestionHasChanged(QuestionVersionInfoModel info)
        {
            int version = _uploader.DradarelQuestion.MetadataVersion();
            if (info.InfoVersion == version)
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Final state. It reports success with an empty message.
    /// </summary>
    public class CompeletedQuetionState : IQuestionUploaderState
    {
        public QuestionUploadState Status
        {
            get { return QuestionUploadState.Compeleted; }
        }
        public double Progress
        {
            get { return 1.0; }
        }
        public string Step
        {
            get { return "完成上传"; }
        }
        public void Do(QuestionUploader uploader)
        {
            uploader.Notify(UploadQuestionResultType.Successed, string.Empty);
        }
    }
    /// <summary>
    /// Runs one question upload at a time through IQuestionUploaderState objects and reports
    /// progress, step text and the final result through events.
    /// </summary>
    public class QuestionUploader
    {
        private IQuestionUploaderState State { get; set; }
        public DradarelQuestion DradarelQuestion { get; private set; }
        /// <summary>
        /// Checked only in Changed, so a cancel takes effect at the next state change and not
        /// during a running command.
        /// </summary>
        private bool _cancel = false;

        public event UploadProgressEventHandle UploadProgress;
        protected virtual void OnUploadProgress(double progress)
        {
            // Copying the delegate to a local first keeps an unsubscribe between the null check
            // and the call from causing a null invocation.
            var handle = UploadProgress;
            if (handle != null) handle(progress);
        }

        public event UploadStepEventHandle UploadStep;
        protected virtual void OnUploadStep(string step)
        {
            var handle = UploadStep;
            if (handle != null) handle(step);
        }

        public event UploadQuestionCompletedEventHandle UploadCompleted;
        protected virtual void OnUploadCompleted(UploadQuestionResultType action, string errormessage)
        {
            var handle = UploadCompleted;
            if (handle != null) handle(action, errormessage);
        }

        /// <summary>
        /// Resetting _cancel lets the same uploader be reused after a cancelled run.
        /// </summary>
        public void Upload(DradarelQuestion question)
        {
            _cancel = false;

            DradarelQuestion = question;

            var state = new CheckQuestionInfoState();
            Changed(state);
        }
        public void Cancel()
        {
            _cancel = true;
        }

        /// <summary>
        /// Moves to the next state. Progress and step are raised before State is replaced and its
        /// Do runs, so listeners see the new step's values first.
        /// </summary>
        public void Changed(IQuestionUploaderState state)
        {
            // A pending cancel ends the run here, and the given state is never entered.
            if (_cancel)
            {
                OnUploadCompleted(UploadQuestionResultType.Cancel, "上传被取消");
                return;
            }

            OnUploadProgress(state.Progress);
            OnUploadStep(state.Step);

            State = state;
            State.Do(this);
        }
        /// <summary>
        /// Ends the run with the given result. Unlike Changed, it does not check _cancel.
        /// </summary>
        public void Notify(UploadQuestionResultType result, string errorMessage)
        {
            OnUploadCompleted(result, errorMessage);
        }

        private UploadCourseModel _uploadQuestionModel;
        public void Set(UploadCourseModel model)
        {
            _uploadQuestionModel = model;
        }
        /// <summary>
        /// Requires Set to have been called for this run. Otherwise _uploadQuestionModel is null.
        /// </summary>
        public string QuestionSourceFileUrl()
        {
            return _uploadQuestionModel.SourceFileUrl;
        }
    }
    /// <summary>
    /// Uploads the question's zip file for app question types. Other types go straight to
    /// AddQuestionInfoState without any upload.
    /// </summary>
    public class UploadQuestionState : IQuestionUploaderState
    {
        public QuestionUploadState Status
        {
            get { return QuestionUploadState.CheckInfo; }
        }
        public double Progress
        {
            get { return 0.3; }
        }
        public string Step
        {
            get { return "正在上传测验题"; }
        }
        public void Do(QuestionUploader uploader)
        {
            if (!uploader.DradarelQuestion.IsAppQuestionType())
            {
                uploader.Changed(new AddQuestionInfoState());
                return;
            }
            string param = uploader.DradarelQuestion.QuestionZipFile();
            var cmd = new CommandOfUploadQuestion { DeliveryParam = param };
            // On success the returned UploadCourseModel is stored on the uploader before
            // AddQuestionState runs, because that state reads the source file URL from it.
            cmd.NotifyResult += delegate(Command c)
                                {
                                    if (cmd.LoadResult == LoadResult.Failed)
                                    {
                                        uploader.Notify(UploadQuestionResultType.Failed, cmd.GetErrorMessage());
                                        return;
                                    }
                                    uploader.Set((UploadCourseModel)c.Model);
                                    uploader.Changed(new AddQuestionState());
                                };
            // Unlike the other states, this command is started through BusinessCommandManager with
            // a NotifyResult handler instead of cmd.Do.
            BusinessCommandManager.Start(cmd);
        }
    }
}
