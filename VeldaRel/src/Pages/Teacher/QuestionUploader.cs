/*
 * Uploads a local quiz question to the cloud as a chain of asynchronous commands. It first looks
 * the question up by guid. If the cloud copy has the same metadata version, it finishes at once;
 * if the version differs, it asks the user before overwriting; if the question is absent, it
 * continues. App-type questions have their zip uploaded and are then registered using the first
 * sub-question's answer and type. Other questions only have their info added. Each stage runs
 * through Upload(UploadPartType), which raises step and progress events, and each command callback
 * advances to the next stage. _dradarelQuestion, _versionInfoModel and _uploadCourseModel carry
 * data between stages.
 */
using System;
using System.Windows;

using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Params;
using VeldaRel.Business.Model;
using VeldaRel.Log;

namespace VeldaRel.Pages.Teacher
{
    public class QuestionUploader
    {
        /// <summary>
        /// Checked only in the command callbacks, so Cancel takes effect at the next server reply.
        /// </summary>
        bool _cancel;

        /// <summary>
        /// The question being uploaded. After AddQuestion succeeds, it may be replaced by the
        /// instance returned from the local question library.
        /// </summary>
        DradarelQuestion _dradarelQuestion;

        /// <summary>
        /// Result of the guid lookup. A QuestionId above zero means the cloud already holds the
        /// question.
        /// </summary>
        QuestionVersionInfoModel _versionInfoModel;
        /// <summary>
        /// Set by the zip upload callback. Its SourceFileUrl is sent by the AddQuestion stage,
        /// which is only reached after that upload.
        /// </summary>
        UploadCourseModel _uploadCourseModel;

        public event UploadProgressEventHandle UploadProgress;
        protected virtual void OnUploadProgress(double progress)
        {
            var eventHandle = UploadProgress;
            if (eventHandle != null)
                eventHandle(progress);
        }

        /// <summary>
        /// AddQuestion and AddQuestionInfo are alternative branches, so both report 0.6. A non-app
        /// question goes 0, then 0.3, then 0.6, then 1.0.
        /// </summary>
        void OnUploadProgress(UploadPartType type)
        {
            double progress = 0.0;
            switch (type)
            {
                case UploadPartType.CheckInfo:
                    progress = 0.0;
                    break;
                case UploadPartType.UploadQuestion:
                    progress = 0.3;
                    break;
                case UploadPartType.AddQuestion:
                    progress = 0.6;
                    break;
                case UploadPartType.AddQuestionInfo:
                    progress = 0.6;
                    break;
                case UploadPartType.Compeleted:
                    progress = 1.0;
                    break;
            }

            OnUploadProgress(progress);
        }

        public event UploadStepEventHandle UploadStep;
        protected virtual void OnUploadStep(string step)
        {
            var eventHandle = UploadStep;
            if (eventHandle != null)
                eventHandle(step);
        }

        void OnUploadStep(UploadPartType type)
        {
            string step = "";
            switch (type)
            {
                case UploadPartType.CheckInfo:
                    step = "正在检查信息";
                    break;
                case UploadPartType.UploadQuestion:
                    step = "正在上传测验题";
                    break;
                case UploadPartType.AddQuestion:
                    step = "正在添加测验题";
                    break;
                case UploadPartType.AddQuestionInfo:
                    step = "正在添加测验题信息";
                    break;
                case UploadPartType.Compeleted:
                    step = "上传成功";
                    break;
            }

            OnUploadStep(step);
        }

        public event UploadQuestionCompletedEventHandle UploadCompleted;
        protected virtual void OnUploadCompleted(UploadQuestionResultType action, string errormessage)
        {
            var eventHandle = UploadCompleted;
            if (eventHandle != null)
                eventHandle(action, errormessage);
        }
        
        public event MoveOneFromAssociatePlaceNotifyEventHandle MoveOneFromAssociatePlaceNotify;
        protected virtual void OnMoveOneFromAssociatePlaceNotify(string guid)
        {
            var eventHandle = MoveOneFromAssociatePlaceNotify;
            if (eventHandle != null)
                eventHandle(guid);
        }

        public void Cancel()
        {
            _cancel = true;
        }

        /// <summary>
        /// The question must be non-null. A null value fails at QuestionGuid inside the CheckInfo
        /// stage, which is caught and reported as Failed.
        /// </summary>
        public void Upload(DradarelQuestion question)
        {
            _dradarelQuestion = question;
            Upload(UploadPartType.CheckInfo);
        }

        /// <summary>
        /// Exceptions thrown while a stage runs, including nested stages, are logged and reported
        /// as a Failed completion with a general message.
        /// </summary>
        void Upload(UploadPartType type)
        {
            try
            {
                switch (type)
                {
                    case UploadPartType.CheckInfo:
                        OnUploadStep(type);
                        OnUploadProgress(type);

                        string guid = _dradarelQuestion.QuestionGuid();
                        PostGetQuestionInfoCommand(guid);
                        break;
                    case UploadPartType.UploadQuestion:
                        OnUploadStep(type);
                        OnUploadProgress(type);

                        // Only app-type questions have a zip to upload; other questions go
                        // straight to registering their info.
                        if (!_dradarelQuestion.IsAppQuestionType())
                        {
                            Upload(UploadPartType.AddQuestionInfo);
                        }
                        else
                        {
                            string path = _dradarelQuestion.QuestionZipFile();
                            PostUploadQuestionCommand(path);
                        }
                        break;
                    case UploadPartType.AddQuestion:
                        OnUploadStep(type);
                        OnUploadProgress(type);

                        int subQuestionCount =_dradarelQuestion.GetSubQuestionCount();
                        // Only sub-question 0 is used. Its answer (cast to short), type and own
                        // guid are sent, not the question's guid.
                        DradarelSubQuestionInfo subQuestionInfo = _dradarelQuestion.GetSubQuestionInfo(0);

                        DradarelCourseCategory category = _dradarelQuestion.Category();
                        PostAddCloudQuestionCommand(_uploadCourseModel.SourceFileUrl, (short)subQuestionInfo.objective_answer, subQuestionInfo.type, subQuestionInfo.guid, category.StudyStage, category.Grade, category.Subject, _dradarelQuestion.Name());
                        break;
                    case UploadPartType.AddQuestionInfo:
                        OnUploadStep(type);
                        OnUploadProgress(type);

                        string guid2 = _dradarelQuestion.QuestionGuid();
                        DradarelCourseCategory category1 = _dradarelQuestion.Category();
                        string name1 = _dradarelQuestion.Name();

                        PostAddCloudQuestionInfoCommand(guid2, category1.StudyStage, category1.Grade, category1.Subject, name1);
                        break;
                    case UploadPartType.Compeleted:
                        OnUploadStep(type);
                        OnUploadProgress(type);

                        OnUploadCompleted(UploadQuestionResultType.Successed, string.Empty);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                OnUploadCompleted(UploadQuestionResultType.Failed, "上传或发布过程中出现异常");
            }
        }

        enum UploadPartType
        {
            CheckInfo,
            UploadQuestion,
            AddQuestion,
            AddQuestionInfo,
            Compeleted,
        }

        void PostGetQuestionInfoCommand(string guid)
        {
            CommandOfGetCloudQuestionInfoByGuid cmd = new CommandOfGetCloudQuestionInfoByGuid();
            cmd.DeliveryParam = new CheckCloudQuestionInfoParam()
            {
                Guid = guid,
                TeacherId = App.UserConfigInfos().Id,
            };
            cmd.NotifyResult += GetCourseInfo_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        void GetCourseInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadQuestionResultType.Cancel, "上传被取消");
                return;
            }

            // This lookup treats a default LoadResult or a null model as failure. The later
            // callbacks test only for LoadResult.Failed.
            if ((cmd.LoadResult == default(VeldaRel.Common.LoadResult)) || (cmd.Model == null))
            {
                OnUploadCompleted(UploadQuestionResultType.Failed, cmd.GetErrorMessage());
                return;
            }

            _versionInfoModel = (QuestionVersionInfoModel)cmd.Model;
            if (_versionInfoModel.QuestionId > 0)
            {
                // An unchanged version ends the run as Successed without uploading anything.
                if (QuestionHasChanged(_versionInfoModel))
                {                   
                   // The Yes/No box is modal over the main window. Any answer other than Yes ends
                   // the run as Cancel.
                   MessageBoxResult dr= MessageBox.Show(Application.Current.MainWindow, "云端已存在该试题，是否需要覆盖上传？", "提示", MessageBoxButton.YesNo);
                    if (dr!=MessageBoxResult.Yes)
                    {
                            OnUploadCompleted(UploadQuestionResultType.Cancel, "上传被取消");
                        return;
                    }
                    // Overwriting follows the same path as a first upload.
                    Upload(UploadPartType.UploadQuestion);
                }
                else
                {
                    Upload(UploadPartType.Compeleted);
                }
            }
            else
            {
                Upload(UploadPartType.UploadQuestion);
            }
        }

        /// <summary>
        /// Any difference counts as a change, whether the cloud version is higher or lower. For
        /// example, cloud InfoVersion 3 with local version 4 returns true.
        /// </summary>
        bool QuestionHasChanged(QuestionVersionInfoModel info)
        {
            int version = _dradarelQuestion.MetadataVersion();
            if (info.InfoVersion == version)
            {
                return false;
            }
            return true;
        }

        void PostUploadQuestionCommand(string path)
        {
            CommandOfUploadQuestion cmd = new CommandOfUploadQuestion();
            cmd.DeliveryParam = path;
            cmd.NotifyResult += UploadQuestion_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        void UploadQuestion_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadQuestionResultType.Cancel, "上传被取消");
                return;
            }

            // Only an explicit Failed result stops the run here. Any other result is accepted, and
            // its model is cast to UploadCourseModel.
            if (cmd.LoadResult == VeldaRel.Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadQuestionResultType.Failed, cmd.GetErrorMessage());
                return;
            }

            _uploadCourseModel = (UploadCourseModel)cmd.Model;
            Upload(UploadPartType.AddQuestion);
        }

        void PostAddCloudQuestionCommand(string fileName, short answer, VeldaRel.Common.QuestionType type, string guid, int stagedId, int gradeId, int subjectId, string name)
        {
            CommandOfAddCloudQuestion cmd = new CommandOfAddCloudQuestion();
            // The guid and file name are passed through GetUrlUtf8String before sending, while
            // Name is sent unchanged.
            cmd.DeliveryParam = new CloudQuestionParams()
                {
                    RightAnswer = answer,
                    QuestionType = type,
                    TeacherId = App.UserConfigInfos().Id,

                    Guid = DradarelStringConverter.GetUrlUtf8String(guid),
                    FileName =DradarelStringConverter.GetUrlUtf8String( fileName),
                    SchoolStageId = stagedId,
                    GradeId = gradeId,
                    SubjectId = subjectId,
                    Name = name,
                };

            cmd.NotifyResult += AddCloudQuestion_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        void AddCloudQuestion_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadQuestionResultType.Cancel, "上传被取消");
                return;
            }

            if (cmd.LoadResult == VeldaRel.Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadQuestionResultType.Failed, cmd.GetErrorMessage());
                return;
            }

            CloudQuestionIdAndVersionModel model = (CloudQuestionIdAndVersionModel)cmd.Model;

            // Storing the server's version locally makes the next lookup match. For example, if
            // the server returns 5, the local version becomes 5, so a later upload with cloud
            // InfoVersion 5 finishes without re-uploading.
            SaveDradarelQuestionInfoVersion(_dradarelQuestion, (int)model.InfoVersion);

            // ref lets the helper replace _dradarelQuestion with the instance returned from the
            // associate manager. If the library or that result is null, the current object is
            // kept.
            MoveQuestionFromAssociateQuestionManager(ref _dradarelQuestion);

            Upload(UploadPartType.Compeleted);
        }

        void SaveDradarelQuestionInfoVersion(DradarelQuestion dradarelQuestion, int version)
        {
            dradarelQuestion.SetMetadataVersion(version);
        }
        /// <summary>
        /// The guid is read from the question passed in before the library lookup. If the library
        /// or its result is null, the method returns with the question unchanged.
        /// </summary>
        void MoveQuestionFromAssociateQuestionManager(ref DradarelQuestion question)
        {
            string guid = question.QuestionGuid();
            DradarelQuestionManager questionMgr = App.LocalDradarelCourseManager().QuestionLibrary();
            if (questionMgr == null) return;  

            DradarelQuestion resultQuestion = questionMgr.MoveQuestionFromAssociateQuestionManager(guid);
            if (resultQuestion != null)
            {
                question = resultQuestion;
            }
        }

        /// <summary>
        /// This path registers info only. Its callback does not update the local metadata version,
        /// unlike the AddQuestion path.
        /// </summary>
        void PostAddCloudQuestionInfoCommand(string guid, int stagedId, int gradeId, int subjectId,string name)
        {
            CommandOfAddCloudQuestionInfo cmd = new CommandOfAddCloudQuestionInfo();
            cmd.DeliveryParam = new CloudQuestionInfoParams()
            {
                Guid = guid,
                TeacherId = App.UserConfigInfos().Id,

                SchoolStageId = stagedId,
                GradeId = gradeId,
                SubjectId = subjectId,
                Name = name,
            };
            cmd.NotifyResult += AddCloudQuestionInfo_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Apart from the failure test, this callback goes straight to Compeleted.
        /// </summary>
        void AddCloudQuestionInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadQuestionResultType.Cancel, "上传被取消");
                return;
            }

            if (cmd.LoadResult == VeldaRel.Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadQuestionResultType.Failed, cmd.GetErrorMessage());
                return;
            }

            Upload(UploadPartType.Compeleted);
        }
    }
}
