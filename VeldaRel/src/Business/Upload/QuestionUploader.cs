/*
 * Uploads one DradarelQuestion to the cloud as a chain of asynchronous commands. Each command is
 * started through BusinessCommandManager and continued from its NotifyResult callback. The private
 * Upload(UploadPartType) dispatches every step: it raises the step and progress events, then
 * starts that step's command. Each callback either picks the next step or ends the run with
 * UploadCompleted. The steps run CheckInfo, then UploadQuestion, then AddQuestion or
 * AddQuestionInfo, then Compeleted, and they share their state through instance fields.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Params;
using VeldaRel.Business.Model;
using VeldaRel.Common.Config;
using VeldaRel.Log;
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Upload
{
    public class QuestionUploader
    {
        /// <summary>
        /// Reports a completion fraction between 0.0 and 1.0, taken from ProgressDict for the step
        /// being entered.
        /// </summary>
        public event UploadProgressEventHandle UploadProgress;
        protected virtual void OnUploadProgress(double progress)
        {
            // The handler is copied to a local first, so a subscriber that unsubscribes between
            // the null check and the call cannot cause a null invocation.
            UploadProgressEventHandle handle = this.UploadProgress;
            if (handle != null)
            {
                handle(progress);
            }
        }
        private void OnUploadProgress(UploadPartType type)
        {
            
            double progress = ProgressDict[type];
            this.OnUploadProgress(progress);
        }

        /// <summary>
        /// Holds a fixed fraction per step. For example, a non-app question reports 0.0, 0.3 and
        /// 0.6, then 1.0 when it completes. AddQuestion and AddQuestionInfo share 0.6 because each
        /// run takes only one of them.
        /// </summary>
        private static readonly Dictionary<UploadPartType, double> ProgressDict = new Dictionary<UploadPartType, double>()
        {
            {UploadPartType.CheckInfo,0.0},
            {UploadPartType.UploadQuestion,0.3},
            {UploadPartType.AddQuestion,0.6},
            {UploadPartType.AddQuestionInfo,0.6},
            {UploadPartType.Compeleted,1.0}
        };

        public event UploadStepEventHandle UploadStep;
        protected virtual void OnUploadStep(string step)
        {
            UploadStepEventHandle handle = this.UploadStep;
            if (handle != null)
            {
                handle(step);
            }
        }
        private void OnUploadStep(UploadPartType type)
        {
            
            string desc = DescDict[type];
            this.OnUploadStep(desc);
        }

        /// <summary>
        /// Holds the user-facing text raised through UploadStep when each step is entered. It is
        /// keyed by the same five steps as ProgressDict, so no lookup can miss.
        /// </summary>
        private static readonly Dictionary<UploadPartType, string> DescDict = new Dictionary<UploadPartType, string>()
        {
            {UploadPartType.CheckInfo,"正在上传测验题"},
            {UploadPartType.UploadQuestion,"正在添加测验题"},
            {UploadPartType.AddQuestion,"正在添加测验题信息"},
            {UploadPartType.AddQuestionInfo,"正在添加测验题信息"},
            {UploadPartType.Compeleted,"上传成功"}
        };
        
        /// <summary>
        /// Carries the outcome (Successed, Failed or Cancel) and a message. The message is empty on
        /// success and is the command's error text or a fixed text otherwise.
        /// </summary>
        public event UploadQuestionCompletedEventHandle UploadCompleted;
        protected virtual void OnUploadCompleted(UploadQuestionResultType action,string errormessage)
        {
            UploadQuestionCompletedEventHandle handle = this.UploadCompleted;
            if (handle != null)
            {
                handle(action,errormessage);
            }
        }

        public event MoveOneFromAssociatePlaceNotifyEventHandle MoveOneFromAssociatePlaceNotify;
        protected virtual void OnMoveOneFromAssociatePlaceNotify(string guid)
        {
            MoveOneFromAssociatePlaceNotifyEventHandle handle = this.MoveOneFromAssociatePlaceNotify;
            if (handle != null)
            {
                handle(guid);
            }
        }

        /// <summary>
        /// Only sets a flag, which each callback checks when its command reports back. A command
        /// already running is not stopped here. The flag is never cleared, so after a cancel every
        /// later callback on this instance ends the run as Cancel.
        /// </summary>
        public void Cancel() 
        {
            this._cancel = true;
        }
      
        private bool _cancel = false;



        /// <summary>
        /// Entry point: it stores the question and starts the CheckInfo step, then returns as soon
        /// as that first command is started. The outcome arrives later through UploadCompleted. A
        /// second call before that would overwrite the shared fields.
        /// </summary>
        public void Upload( DradarelQuestion question)
        {
            this._dradarelQuestion = question;
            //开始检查云端试题版本信息
            this.Upload(UploadPartType.CheckInfo);
        }

        private DradarelQuestion _dradarelQuestion = null;

        /// <summary>
        /// Set by the CheckInfo callback from the cloud's record for this question's guid.
        /// </summary>
        private QuestionVersionInfoModel _versionInfoModel = null;

        /// <summary>
        /// Set by the zip-upload callback and read by the AddQuestion step for SourceFileUrl. The
        /// step order guarantees it is filled before it is read.
        /// </summary>
        private UploadCourseModel _uploadCourseModel=null;

        /// <summary>
        /// Raises step and progress events, then runs the work for one step. Steps are chained by
        /// callbacks and, for non-app questions, by a direct recursive call.
        /// </summary>
        private void Upload(UploadPartType type) 
        {
            // Only exceptions thrown while this call runs, including a step called recursively
            // from it, are logged and turned into a Failed completion.
            try
            {
                this.OnUploadStep(type);
                this.OnUploadProgress(type);
                switch (type)
                {
                    case UploadPartType.CheckInfo:
                        string guid = this._dradarelQuestion.QuestionGuid();
                        this.PostGetQuestionInfoCommand(guid);
                        break;
                    case UploadPartType.UploadQuestion:
                        // Non-app questions skip the zip upload and AddQuestion and only send
                        // their info. The recursive call raises the events again, so a listener
                        // sees the UploadQuestion step followed immediately by AddQuestionInfo.
                        if (this._dradarelQuestion.IsAppQuestionType() == false)
                        {
                            this.Upload(UploadPartType.AddQuestionInfo);
                        }
                        else
                        {
                            string zippath = this._dradarelQuestion.QuestionZipFile();
                            this.PostUploadQuestionCommand(zippath);
                        }
                        break;
                    case UploadPartType.AddQuestion:
                        int count = this._dradarelQuestion.GetSubQuestionCount();
                        // Only sub-question 0 supplies the answer, type and guid sent to the
                        // cloud.
                        DradarelSubQuestionInfo subQuestionInfo = this._dradarelQuestion.GetSubQuestionInfo(0);
                        DradarelCourseCategory course = this._dradarelQuestion.Category();
                        // The file reference is the SourceFileUrl returned by the zip upload, and
                        // the answer is narrowed to short to fit CloudQuestionParams.
                        this.PostAddCloudQuestionCommand(this._uploadCourseModel.SourceFileUrl,
                            (short)subQuestionInfo.objective_answer, subQuestionInfo.type, subQuestionInfo.guid, course.StudyStage, course.Grade, course.Subject, this._dradarelQuestion.Name());
                        break;
                    case UploadPartType.AddQuestionInfo:
                        string guid2 = this._dradarelQuestion.QuestionGuid();
                        DradarelCourseCategory category = this._dradarelQuestion.Category();
                        string name = this._dradarelQuestion.Name();
                        this.PostAddCloudQuestionInfoCommand(guid2, category.StudyStage, category.Grade, category.Subject, name);
                        break;
                    case UploadPartType.Compeleted:
                        this.OnUploadCompleted(UploadQuestionResultType.Successed,string.Empty);
                        break;
                }
            }
            catch (Exception error)
            {
                LogHelper.WriteException(error);
                this.OnUploadCompleted(UploadQuestionResultType.Failed, "上传或发布过程中出现异常");
            }
        }

        private void PostGetQuestionInfoCommand(string guid)
        {
            CommandOfGetCloudQuestionInfoByGuid cmd = new CommandOfGetCloudQuestionInfoByGuid();
            // The lookup is scoped to the current user's Id from UserConfigInfos.
            cmd.DeliveryParam = new CheckCloudQuestionInfoParam()
                                    {
                                        Guid = guid,
                                        TeacherId = UserConfigInfos.Instance().Id
                                    };
            cmd.NotifyResult += GetCourseInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void GetCourseInfo_NotifyResult(Command cmd)
        {
            if (this._cancel)
            {
                this.OnUploadCompleted(UploadQuestionResultType.Cancel,"上传被取消");
                return;
            }
            // A successful load with no model is treated as a failure too, because the cast below
            // needs a QuestionVersionInfoModel.
            if (cmd.LoadResult == LoadResult.Failed || cmd.Model==null)
            {
                this.OnUploadCompleted(UploadQuestionResultType.Failed, cmd.GetErrorMessage());
                return;
            }
            _versionInfoModel = (QuestionVersionInfoModel) cmd.Model;
            // A QuestionId above 0 means the cloud already has this question. Otherwise it is new
            // and goes straight to uploading.
            if (_versionInfoModel.QuestionId > 0)
            {
                if (this.QuestionHasChanged(this._versionInfoModel))
                {
                    // The modal box, owned by the main window, holds this callback until the user
                    // answers. Any answer but Yes ends the run as Cancel.
                    var result = MessageBox.Show(Application.Current.MainWindow, "云端已存在该试题，是否需要覆盖上传？", "提示", MessageBoxButton.YesNo);
                    if (result != MessageBoxResult.Yes)
                    {
                        this.OnUploadCompleted(UploadQuestionResultType.Cancel, "上传被取消");
                        return;
                    }
                    this.Upload(UploadPartType.UploadQuestion);
                }
                else
                {
                    // Matching versions mean nothing changed, so the run completes successfully
                    // without uploading anything.
                    this.Upload(UploadPartType.Compeleted);
                }
            }
            else
            {
                this.Upload(UploadPartType.UploadQuestion);
            }
        }

        /// <summary>
        /// Compares the cloud InfoVersion with the local metadata version. For example, local 3 and
        /// cloud 3 gives false, so nothing is uploaded. Local 3 and cloud 2 gives true, so the user
        /// is asked before overwriting.
        /// </summary>
        private bool QuestionHasChanged(QuestionVersionInfoModel info) 
        {
            int version= this._dradarelQuestion.MetadataVersion();
            if (info.InfoVersion == version)
            {
                return false;
            }
            else { return true; }
        }

        private void PostUploadQuestionCommand(string path)
        {
            CommandOfUploadQuestion cmd = new CommandOfUploadQuestion();
            cmd.DeliveryParam = path;
            cmd.NotifyResult += UploadQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void UploadQuestion_NotifyResult(Command cmd)
        {
            if (this._cancel)
            {
                this.OnUploadCompleted(UploadQuestionResultType.Cancel, "上传被取消");
                return;
            }

            if (cmd.LoadResult == LoadResult.Failed)
            {

                this.OnUploadCompleted(UploadQuestionResultType.Failed, cmd.GetErrorMessage());
                return;
            }
            // The upload result supplies SourceFileUrl for the AddQuestion step that follows.
            this._uploadCourseModel = (UploadCourseModel)cmd.Model;
            this.Upload(UploadPartType.AddQuestion);

        }

        private void PostAddCloudQuestionCommand(string fileName,short answer,QuestionType  type,string guid,int stagedId,int gradeId,int subjectId,string name )
        {
            CommandOfAddCloudQuestion cmd = new CommandOfAddCloudQuestion();
            cmd.DeliveryParam = new CloudQuestionParams()
                                    {
                                        RightAnswer = answer,
                                        QuestionType = type,
                                        TeacherId = UserConfigInfos.Instance().Id,
                                        Guid = DradarelStringConverter.GetUrlUtf8String(guid),
                                        FileName = DradarelStringConverter.GetUrlUtf8String(fileName),
                                        SchoolStageId = stagedId,
                                        GradeId = gradeId,
                                        SubjectId =  subjectId,
                                        Name=name
                                    };
            cmd.NotifyResult += AddCloudQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void AddCloudQuestion_NotifyResult(Command cmd)
        {
            if (this._cancel)
            {
                this.OnUploadCompleted(UploadQuestionResultType.Cancel, "上传被取消");
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                this.OnUploadCompleted(UploadQuestionResultType.Failed, cmd.GetErrorMessage());
                return;
            }
            CloudQuestionIdAndVersionModel model=(CloudQuestionIdAndVersionModel)cmd.Model;
            // Storing the cloud's new InfoVersion locally makes a later CheckInfo find equal
            // versions and complete without re-uploading.
            this.SaveDradarelQuestionInfoVersion(this._dradarelQuestion,(int) model.InfoVersion);
            //更新
            this.MoveQuestionFromAssociateQuestionManager(ref _dradarelQuestion);
            this.Upload(UploadPartType.Compeleted);
        }

        private void SaveDradarelQuestionInfoVersion(DradarelQuestion dradarelQuestion, int version)
        {
            dradarelQuestion.SetMetadataVersion(version);
        }

        private void MoveQuestionFromAssociateQuestionManager(ref DradarelQuestion question)
        {
            string guid = question.QuestionGuid();
            DradarelQuestionManager questionLibrary = App.LocalDradarelCourseManager().QuestionLibrary();
            // Without a question library the current question object is kept as it is.
            if (questionLibrary == null)
                return;
            DradarelQuestion dradarelQuestion = questionLibrary.MoveQuestionFromAssociateQuestionManager(guid);
            // A null result from the library also leaves the caller's reference untouched.
            if (dradarelQuestion != null)
            {
                question = dradarelQuestion;
            }

        }

        private void PostAddCloudQuestionInfoCommand(string guid, int stagedId, int gradeId, int subjectId,string name)
        {
            CommandOfAddCloudQuestionInfo cmd = new CommandOfAddCloudQuestionInfo();
            cmd.DeliveryParam = new CloudQuestionInfoParams()
                                    {
                                        Guid = guid,
                                        TeacherId = UserConfigInfos.Instance().Id,
                                        SchoolStageId = stagedId,
                                        GradeId = gradeId,
                                        SubjectId = subjectId,
                                        Name=name
                                    };
            cmd.NotifyResult += AddCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
                         
        /// <summary>
        /// Ends the AddQuestionInfo path with success. Unlike AddCloudQuestion_NotifyResult, it
        /// does not update the local metadata version.
        /// </summary>
        void AddCloudQuestionInfo_NotifyResult(Command cmd)
        {
            if (this._cancel)
            {
                this.OnUploadCompleted(UploadQuestionResultType.Cancel, "上传被取消");
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                this.OnUploadCompleted(UploadQuestionResultType.Failed, cmd.GetErrorMessage());
                return;
            }
            this.Upload(UploadPartType.Compeleted);
        }
        /// <summary>
        /// Lists the steps in run order. AddQuestion and AddQuestionInfo are alternatives chosen by
        /// IsAppQuestionType.
        /// </summary>
        private enum UploadPartType
        {
            CheckInfo,
            UploadQuestion,
            AddQuestion,
            AddQuestionInfo,
            Compeleted
            
        }
     }
}
