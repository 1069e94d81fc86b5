/*
 * Uploads one attachment as a chain of asynchronous steps: zip the file, ask the server by MD5
 * whether it already has it, upload the zip only if needed, register the attachment's details,
 * then report success. Each command's result handler calls the private Upload overload with the
 * next step, and that overload raises the step text and progress fraction before doing the work.
 * Fields carry the name, path, zip object, upload flag and server file URL from step to step, so
 * one instance holds one upload's state, and a second Upload call overwrites it. UploadCompleted
 * ends the chain with Successed, Failed or Cancel.
 */
using System;
using System.IO;
using System.Windows.Controls;
using VeldaRel.Bridger;
using VeldaRel.Log;
using VeldaRel.Business;
using VeldaRel.Common;

namespace VeldaRel.Pages.Teacher
{
    public class AttatchmentUploader
    {
        /// <summary>
        /// On success, md5 is the zip's hash and errorMessage is empty; on failure or cancel, md5
        /// is empty.
        /// </summary>
        public delegate void UploadCompletedEventHandle(UploadResultType action, string errorMessage, string md5);
        public enum UploadResultType
        {
            Failed = 0,
            Successed = 1,
            Cancel = 2
        }

        public event UploadCompletedEventHandle UploadCompleted;

        protected virtual void OnUploadCompleted(UploadResultType action, string errormessage, string md5)
        {
            var handle = UploadCompleted;
            if (handle != null) handle(action, errormessage, md5);
        }

        public event UploadProgressEventHandle UploadProgress;

        protected virtual void OnUploadProgress(double progress)
        {
            var handle = UploadProgress;
            if (handle != null) handle(progress);
        }

        /// <summary>
        /// Maps each step to a fixed fraction: 0, 0.2, 0.5, 0.7 and 1, raised as the step starts,
        /// so the zip transfer itself reports no finer progress than 0.5.
        /// </summary>
        private void OnUploadProgress(UploadPartType type)
        {
            double progress = 0;
            switch (type)
            {
                case UploadPartType.CreateZipFile:
                    progress = 0;
                    break;
                case UploadPartType.CheckInfo:
                    progress = 0.2;
                    break;
                case UploadPartType.UploadZip:
                    progress = 50 / 100.0;
                    break;
                case UploadPartType.AddAttatchmentInfo:
                    progress = 0.7;
                    break;
                case UploadPartType.Compeleted:
                    progress = 1;
                    break;
            }
            this.OnUploadProgress(progress);
        }

        public event UploadStepEventHandle UploadStep;

        protected virtual void OnUploadStep(string step)
        {
            var handle = this.UploadStep;
            if (handle != null) handle(step);
        }

        /// <summary>
        /// Maps each step to the status text shown while it runs; Upload calls this together with
        /// the progress mapper at the start of every step.
        /// </summary>
        private void OnUploadStep(UploadPartType type)
        {
            string step = "";
            switch (type)
            {
                case UploadPartType.CreateZipFile:
                    step = "正在创建zip包";
                    break;
                case UploadPartType.CheckInfo:
                    step = "正在检查信息";
                    break;
                case UploadPartType.UploadZip:
                    step = "正在上传文件";
                    break;
                case UploadPartType.AddAttatchmentInfo:
                    step = "正在添加信息";
                    break;
                case UploadPartType.Compeleted:
                    step = "上传完成";
                    break;
             }
            this.OnUploadStep(step);
        }

        private enum UploadPartType
        {
            CreateZipFile = 0,
            CheckInfo = 1,
            UploadZip = 2,
            AddAttatchmentInfo = 3,
            Compeleted = 4
        }

        private string _name;

        private string _file;

        /// <summary>
        /// Set from the check result: true means the server lacks this MD5 and the zip must be
        /// sent.
        /// </summary>
        private bool _needUpload;

        /// <summary>
        /// Server-side file name for the attachment, taken from the check result when the file
        /// already exists and from the upload result otherwise.
        /// </summary>
        private string _sourceFileUrl;

        /// <summary>
        /// Checked only in the command result handlers, so cancelling takes effect at the next
        /// server reply; it does not interrupt a running command or zip creation.
        /// </summary>
        private bool _cancel;

        /// <summary>
        /// The zip produced from _file; its Md5 identifies the attachment in the check, register
        /// and completion steps.
        /// </summary>
        private DradarelGeneralFile _generalFile;

        public void Upload(string name, string file)
        {
            // Clears any earlier cancel before starting, so a cancelled instance can be reused.
            this._cancel = false;
            this._name = name;
            this._file = file;
            this.Upload(UploadPartType.CreateZipFile);
        }

        public void CancelUpload()
        {
            this._cancel = true;
        }

        /// <summary>
        /// Runs one step: it raises the step's text and progress, then starts its work, whose
        /// result handler calls back in with the next step. Any exception thrown inside a step is
        /// logged and reported as Failed.
        /// </summary>
        private void Upload(UploadPartType type)
        {
            try
            {
                switch (type)
                {
                    case UploadPartType.CreateZipFile:
                        this.OnUploadStep(type);
                        this.OnUploadProgress(type);
                        this.CreateZipFile();
                        break;
                    case UploadPartType.CheckInfo:
                        this.OnUploadStep(type);
                        this.OnUploadProgress(type);
                        this.PostCheckAttatchmentFileCommand(this._generalFile.Md5());
                        break;
                    case UploadPartType.UploadZip:
                        this.OnUploadStep(type);
                        this.OnUploadProgress(type);
                        // When the check found the file already on the server, this step passes
                        // straight to registering, so progress goes from 0.5 to 0.7 with no
                        // transfer.
                        if (this._needUpload)
                        {
                            this.PostUploadZipFileCommand(this._generalFile.ZipFile());
                        }
                        else
                        {
                            this.Upload(UploadPartType.AddAttatchmentInfo);
                        }

                        break;
                    case UploadPartType.AddAttatchmentInfo:
                        this.OnUploadStep(type);
                        this.OnUploadProgress(type);
                        // The display name gets the source file's extension appended, e.g. name
                        // "Lesson 1" and file "plan.docx" register as "Lesson 1.docx", while
                        // fi.Name keeps "plan.docx".
                        var fi = new FileInfo(this._file);
                        var fileType = fi.Extension;
                        this.PostAddAttachmentInfoCommand(this._generalFile.Md5(), this._name + fileType, this._sourceFileUrl, fi.Name, (int)fi.Length);
                        break;
                    case UploadPartType.Compeleted:
                        this.OnUploadStep(type);
                        this.OnUploadProgress(type);
                        this.OnUploadCompleted(UploadResultType.Successed, string.Empty, this._generalFile.Md5());
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                this.OnUploadCompleted(UploadResultType.Failed, "上传出现异常", string.Empty);
            }
        }

        private void CreateZipFile()
        {
            try
            {
                // A null zip ends the upload with Failed; exceptions from CreateFile are reported
                // here without being logged, unlike those caught in Upload.
                this._generalFile = App.GeneralFileManager().CreateFile(this._file);
                if (this._generalFile == null)
                {
                    this.OnUploadCompleted(UploadResultType.Failed, "创建Zip包失败", string.Empty);
                    return;
                }

                this.Upload(UploadPartType.CheckInfo);
            }
            catch (Exception)
            {
                this.OnUploadCompleted(UploadResultType.Failed, "创建Zip包出现异常", string.Empty);
            }
        }

        private void PostCheckAttatchmentFileCommand(string md5)
        {
            CommandOfCheckAttatchmentFile cmd = new CommandOfCheckAttatchmentFile()
                                                                        {
                                                                            UriParam = md5
                                                                        };
            cmd.NotifyResult += this.CheckAttatchmentFile_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void CheckAttatchmentFile_NotifyResult(Command cmd)
        {
            // Cancel is checked before the result, so a cancelled upload reports Cancel even when
            // the server call succeeded.
            if (this._cancel)
            {
                this.OnUploadCompleted(UploadResultType.Cancel, "上传被取消", string.Empty);
                return;
            }

            // A missing model counts as a failure, just like a Failed result.
            if ((cmd.LoadResult ==LoadResult.Failed) || (cmd.Model == null))
            {
                this.OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), string.Empty);
                return;
            }

            var model = cmd.Model as Business.Model.CheckPlanDesignModel;
            // IsUpload true means the zip must be sent; false means the server already has the
            // file, and its FileName is reused as the source URL.
            this._needUpload = model.IsUpload;
            if (!model.IsUpload)
            {
                this._sourceFileUrl = model.FileName;
            }

            this.Upload(UploadPartType.UploadZip);
        }

        private void PostUploadZipFileCommand(string zipFile)
        {
            CommandOfUploadAttatchmentFile cmd = new CommandOfUploadAttatchmentFile()
                                                                        {
                                                                            DeliveryParam = zipFile
                                                                        };
            cmd.NotifyResult += this.UploadZipFile_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void UploadZipFile_NotifyResult(Command cmd)
        {
            // Same cancel-then-failure order as the check handler.
            if (this._cancel)
            {
                this.OnUploadCompleted(UploadResultType.Cancel, "上传被取消", string.Empty);
                return;
            }

            if ((cmd.LoadResult ==LoadResult.Failed) || (cmd.Model == null))
            {
                this.OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), string.Empty);
                return;
            }

            var model = cmd.Model as Business.Model.UploadCourseModel;

            // The URL returned by the upload becomes the FileName sent when registering.
            this._sourceFileUrl = model.SourceFileUrl;
            this.Upload(UploadPartType.AddAttatchmentInfo);
        }

        /// <summary>
        /// type defaults to 3 and AccountId is fixed at 0; fileNameUrl is the server-side file and
        /// sourceFileName is the local file name.
        /// </summary>
        private void PostAddAttachmentInfoCommand(string md5, string name, string fileNameUrl, string sourceFileName, int fileSize, int type = 3)
        {
            Business.Params.AddPlanDesignInfoParams param = new Business.Params.AddPlanDesignInfoParams()
                                                                                      {
                                                                                          AccountId = 0,
                                                                                          Guid = md5,
                                                                                          FileName = fileNameUrl,
                                                                                          Name = name,
                                                                                          FileSize = fileSize,
                                                                                          SourceFileName = sourceFileName,
                                                                                          LearnOrTeachType = type,
                                                                                      };
            CommandOfAddAttachments cmd = new CommandOfAddAttachments()
                                                                   {
                                                                       DeliveryParam = param
                                                                   };

            cmd.NotifyResult += this.AddAttachmentInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void AddAttachmentInfo_NotifyResult(Command cmd)
        {
            // Same cancel-then-failure order as the other handlers.
            if (this._cancel)
            {
                this.OnUploadCompleted(UploadResultType.Cancel, "上传被取消", string.Empty);
                return;
            }

            if ((cmd.LoadResult ==LoadResult.Failed) || (cmd.Model == null))
            {
                this.OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), string.Empty);
                return;
            }

            // The chain reaches Compeleted only after registering succeeds; that step reports
            // progress 1 and Successed with the zip's MD5.
            this.Upload(UploadPartType.Compeleted);
        }
    }
}
