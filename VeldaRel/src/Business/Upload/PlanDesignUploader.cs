/*
 * Shares a plan or design file by running a chain of asynchronous server commands: it packs the
 * file, asks the server whether content with the same MD5 already exists, uploads the zip only
 * when the server needs it, and then registers the file's metadata. Each stage is entered through
 * Upload(UploadPlanDesignPartType), which raises the step and progress events and then starts that
 * stage's work. Each command's NotifyResult handler then calls Upload with the next stage, so
 * control hops between callbacks instead of running in one method. Fields filled by earlier stages
 * (_generalFile, _needUpload, _sourceFileUrl) are read by later ones, so the stages must run in
 * enum order. A run ends by raising UploadPlanDesignCompleted with Successed, Failed or Cancel.
 */
using System;
using System.IO;

using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.CoursePublish;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Params;
using VeldaRel.Business.Model;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Business.Upload
{
    public class PlanDesignUploader
    {
        /// <summary>
        /// True selects the plan variant. It is sent as type code 1 (false gives 2) in the check
        /// and info commands, and it picks CommandOfUploadPlanFile over CommandOfUploadDesignFile.
        /// </summary>
        bool _isPlan;
        string _name;
        CourseCategory _category;
        string _file;
        /// <summary>
        /// Set from the check reply. When false, the UploadZip stage sends nothing and goes
        /// straight to AddPlanDesignInfo.
        /// </summary>
        bool _needUpload;
        /// <summary>
        /// Filled from one of two places. If the server already holds the content, it comes from
        /// the check reply's FileName; otherwise it comes from the upload reply's SourceFileUrl.
        /// The info command then sends it as FileName.
        /// </summary>
        string _sourceFileUrl;
        /// <summary>
        /// Read only in the command callbacks, so a cancel takes effect when the next server reply
        /// arrives; a command already started still runs.
        /// </summary>
        bool _cancel;

        /// <summary>
        /// Created by CreateZipFile and null before that. Later stages read its Md5() and ZipFile()
        /// from it.
        /// </summary>
        DradarelGeneralFile _generalFile;

        /// <summary>
        /// Stage order of one upload. Values are also the keys for the fixed progress fractions and
        /// step texts.
        /// </summary>
        enum UploadPlanDesignPartType
        {
            CreateZipFile,
            CheckPlanDesign,
            UploadZip,
            AddPlanDesignInfo,
            Compeleted,
        }

        public void Upload(bool isPlan, string name, CourseCategory category, string file)
        {
            // Clearing the flag lets an instance that was cancelled before be used again.
            // _needUpload and _sourceFileUrl keep old values, but the check callback overwrites
            // them before they are read.
            _cancel = false;

            _isPlan = isPlan;
            _name = name;
            _category = category;
            _file = file;

            Upload(UploadPlanDesignPartType.CreateZipFile);
        }

        public void CancelUpload()
        {
            _cancel = true;
        }

        public event UploadPlanDesignCompletedEventHandle UploadPlanDesignCompleted;
        protected virtual void OnUploadPlanDesignCompleted(UploadPlanResultType action, string errormessage)
        {
            // Copying the delegate to a local means a handler removed between the null test and
            // the call cannot cause a null invocation.
            var eventHandle = UploadPlanDesignCompleted;
            if (eventHandle != null)
                eventHandle(action, errormessage);
        }

        public event UploadProgressEventHandle UploadProgress;
        protected virtual void OnUploadProgress(double progress)
        {
            var eventHandle = UploadProgress;
            if (eventHandle != null)
                eventHandle(progress);
        }
        /// <summary>
        /// Progress is a fixed fraction per stage, not a byte count. For example, entering
        /// UploadZip reports 0.5 whether or not any bytes are sent.
        /// </summary>
        void OnUploadProgress(UploadPlanDesignPartType type)
        {
            double progress = 0.0;
            switch (type)
            {
                case UploadPlanDesignPartType.CreateZipFile:
                    progress = 0.0;
                    break;
                case UploadPlanDesignPartType.CheckPlanDesign:
                    progress = 0.2;
                    break;
                case UploadPlanDesignPartType.UploadZip:
                    progress = 0.5;
                    break;
                case UploadPlanDesignPartType.AddPlanDesignInfo:
                    progress = 0.7;
                    break;
                case UploadPlanDesignPartType.Compeleted:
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
        void OnUploadStep(UploadPlanDesignPartType type)
        {
            string step = "";
            switch (type)
            {
                case UploadPlanDesignPartType.CreateZipFile:
                    step = "正在创建zip包";
                    break;
                case UploadPlanDesignPartType.CheckPlanDesign:
                    step = "正在检查学案设计信息";
                    break;
                case UploadPlanDesignPartType.UploadZip:
                    step = "正在上传学案设计文件";
                    break;
                case UploadPlanDesignPartType.AddPlanDesignInfo:
                    step = "正在添加学案设计信息";
                    break;
                case UploadPlanDesignPartType.Compeleted:
                    step = "完成学案设计分享";
                    break;
            }

            OnUploadStep(step);
        }

        /// <summary>
        /// Exceptions thrown while a stage runs are logged and reported as a Failed completion.
        /// This includes stages nested through CreateZipFile or the skip branch below.
        /// </summary>
        void Upload(UploadPlanDesignPartType type)
        {
            try
            {
                switch (type)
                {
                    case UploadPlanDesignPartType.CreateZipFile:
                        OnUploadStep(type);
                        OnUploadProgress(type);
                        CreateZipFile();
                        break;
                    case UploadPlanDesignPartType.CheckPlanDesign:
                        OnUploadStep(type);
                        OnUploadProgress(type);

                        // The MD5 of the packaged file identifies the content on the server, and
                        // the second argument is 1 for a plan and 2 for a design.
                        PostCheckPlanDesignFileCommand(_generalFile.Md5(), _isPlan ? 1 : 2);
                        break;
                    case UploadPlanDesignPartType.UploadZip:
                        OnUploadStep(type);
                        OnUploadProgress(type);

                        // When the server already has the content, progress jumps from 0.5 to 0.7
                        // with no transfer.
                        if (_needUpload)
                        {
                            PostUploadZipFileCommand(_generalFile.ZipFile());
                        }
                        else
                        {
                            Upload(UploadPlanDesignPartType.AddPlanDesignInfo);
                        }
                        break;
                    case UploadPlanDesignPartType.AddPlanDesignInfo:
                        OnUploadStep(type);
                        OnUploadProgress(type);

                        // Extension, name and size come from the original file, not the zip. The
                        // stored name is _name plus that extension, so "Lesson" with "a.docx"
                        // gives "Lesson.docx".
                        FileInfo fileInfo = new FileInfo(_file);
                        string extension = fileInfo.Extension;
                        PostAddPlanDesignInfoCommand(_generalFile.Md5(), _name + extension, _sourceFileUrl, fileInfo.Name, (int)fileInfo.Length, _isPlan ? 1 : 2);
                        break;
                    case UploadPlanDesignPartType.Compeleted:
                        OnUploadStep(type);
                        OnUploadProgress(type);

                        OnUploadPlanDesignCompleted(UploadPlanResultType.Successed, string.Empty);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                OnUploadPlanDesignCompleted(UploadPlanResultType.Failed, "分享学案设计出现异常");
            }
        }

        /// <summary>
        /// A null result from the file manager or an exception from it ends the run as Failed, each
        /// with its own message. On success the run continues to CheckPlanDesign.
        /// </summary>
        void CreateZipFile()
        {
            try
            {
                _generalFile = DradarelGeneralFileManager.Instance().CreateFile(_file);
                if (_generalFile == null)
                {
                    OnUploadPlanDesignCompleted(UploadPlanResultType.Failed, "创建Zip包失败");
                    return;
                }

                Upload(UploadPlanDesignPartType.CheckPlanDesign);

                // Without this return, the success path would fall through and also raise the
                // exception failure below.
                return;
            }
            catch (Exception)
            {
            }

            OnUploadPlanDesignCompleted(UploadPlanResultType.Failed, "创建Zip包出现异常");
        }

        void PostCheckPlanDesignFileCommand(string md5, int type)
        {
            CommandOfCheckPlanDesignFile cmd = new CommandOfCheckPlanDesignFile();
            // Unlike the other commands, this one sends its parameters as UriParam rather than
            // DeliveryParam.
            cmd.UriParam = new PlanDesignParams
            {
                Md5 = md5,
                Type = type,
            };
            // The handler is attached before Start so a reply delivered during Start is still
            // seen.
            cmd.NotifyResult += CheckPlanDesignFile_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        void CheckPlanDesignFile_NotifyResult(Command cmd)
        {
            // The cancel test comes first, so a cancellation wins even over a successful reply.
            if (_cancel)
            {
                OnUploadPlanDesignCompleted(UploadPlanResultType.Cancel, "上传被取消");
                return;
            }

            // A default LoadResult or a missing model both count as failure, using the command's
            // own error message.
            if ((cmd.LoadResult == default(LoadResult)) || (cmd.Model == null))
            {
                OnUploadPlanDesignCompleted(UploadPlanResultType.Failed, cmd.GetErrorMessage());
                return;
            }

            CheckPlanDesignModel model = (CheckPlanDesignModel)cmd.Model;
            _needUpload = model.IsUpload;
            // IsUpload false means the server already stores this content, so its existing
            // FileName is reused as the source URL.
            if (!model.IsUpload)
            {
                _sourceFileUrl = model.FileName;
            }
            Upload(UploadPlanDesignPartType.UploadZip);
        }

        /// <summary>
        /// Both branches report to the same callback; only the command class differs, chosen by
        /// _isPlan.
        /// </summary>
        void PostUploadZipFileCommand(string zipFile)
        {
            if (_isPlan)
            {
                CommandOfUploadPlanFile cmd = new CommandOfUploadPlanFile();
                cmd.DeliveryParam = zipFile;
                cmd.NotifyResult += UploadZipFile_NotifyResult;

                BusinessCommandManager.Start(cmd);
            }
            else
            {
                CommandOfUploadDesignFile cmd = new CommandOfUploadDesignFile();
                cmd.DeliveryParam = zipFile;
                cmd.NotifyResult += UploadZipFile_NotifyResult;

                BusinessCommandManager.Start(cmd);
            }
        }

        void UploadZipFile_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadPlanDesignCompleted(UploadPlanResultType.Cancel, "上传被取消");
                return;
            }

            if ((cmd.LoadResult == default(LoadResult)) || (cmd.Model == null))
            {
                OnUploadPlanDesignCompleted(UploadPlanResultType.Failed, cmd.GetErrorMessage());
                return;
            }

            UploadCourseModel model = (UploadCourseModel)cmd.Model;
            // This is the URL of the uploaded zip, later sent in the info command.
            _sourceFileUrl = model.SourceFileUrl;
            Upload(UploadPlanDesignPartType.AddPlanDesignInfo);
        }

        void PostAddPlanDesignInfoCommand(string md5, string name, string fileNameUrl, string sourceFileName, int fileSize, int type)
        {
            CommandOfAddPlanDesignInfo cmd = new CommandOfAddPlanDesignInfo();
            // The MD5 is sent as Guid, and type 1 or 2 goes in LearnOrTeachType. Stage, grade and
            // subject come from the category passed to Upload.
            cmd.DeliveryParam = new AddPlanDesignInfoParams
            {
                AccountId = UserConfigInfos.Instance().Id,
                Guid = md5,
                FileName = fileNameUrl,
                Name = name,
                FileSize = fileSize,
                SourceFileName = sourceFileName,
                SchoolStageId = _category.StageId,
                GradeId = _category.GradeId,
                SubjectId = _category.SubjectId,
                LearnOrTeachType = type,
            };
            cmd.NotifyResult += AddPlanDesignInfo_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        void AddPlanDesignInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadPlanDesignCompleted(UploadPlanResultType.Cancel, "上传被取消");
                return;
            }

            if ((cmd.LoadResult == default(LoadResult)) || (cmd.Model == null))
            {
                OnUploadPlanDesignCompleted(UploadPlanResultType.Failed, cmd.GetErrorMessage());
                return;
            }

            // Success is reported only after the server has accepted the metadata.
            Upload(UploadPlanDesignPartType.Compeleted);
        }

    }
}
