/*
 * Uploads a material file to the cloud as a chain of steps. It builds a zip package on a
 * background thread, asks the server whether a file with that MD5 already exists, uploads the zip
 * only when needed, registers the attachment record, and then reports success with the MD5.
 * Upload(UploadPartType) is the dispatcher. It records the current step, raises UploadStep and
 * UploadProgress from two lookup tables, and starts that step; each step's command callback calls
 * it again with the next step. The fields _generalFile, _needUpload and _sourceFileUrl carry
 * results between steps. CancelUpload sets a flag that the command callbacks check, and it aborts
 * the web upload when that step is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Model;
using VeldaRel.Business.Http;
using VeldaRel.Business.Params;
using VeldaRel.Log;
using VeldaRel.Business.Enum;
using VeldaRel.Business.CoursePublish;

namespace VeldaRel.Business.Upload
{
    /// <summary>
    /// 素材
    /// </summary>
    public class AttatchmentUploader
    {
        #region 定义
        /// <summary>
        /// Steps in the order they run; each value is a key in ProgressDict and DescDict.
        /// </summary>
        private enum UploadPartType
        {
            CreateZipFile,
            CheckInfo,
            UploadZip,
            AddAttatchmentInfo,
            Compeleted,
        }

        /// <summary>
        /// Reported through UploadCompleted; Successed carries the package MD5, while Failed and
        /// Cancel pass an empty MD5.
        /// </summary>
        public enum UploadResultType
        {
            Failed,  //上传失败
            Successed, //上传成功
            Cancel//上传被取消操作
        }

        private string _name;
        /// <summary>
        /// Path of the source file; it is read again for its size in the check step and for its
        /// name and extension when registering.
        /// </summary>
        private string _file;
        /// <summary>
        /// Taken from the server check; true means the zip must be uploaded, false means the server
        /// already holds the file.
        /// </summary>
        private bool _needUpload;
        /// <summary>
        /// Cloud address of the file, taken from the check response when the file already exists,
        /// or from the upload response otherwise.
        /// </summary>
        private string _sourceFileUrl;
        /// <summary>
        /// Set by CancelUpload and reset by Upload. It is read only when a command result arrives,
        /// so a running zip creation continues until it finishes.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// Package built from _file; its Md5 identifies the file in the check request, the
        /// attachment record and the completion event.
        /// </summary>
        private DradarelGeneralFile _generalFile;

        public delegate void UploadCompletedEventHandle(UploadResultType action, string errorMessage, string md5);

        public event UploadCompletedEventHandle UploadCompleted;

        #region protected 

        protected virtual void OnUploadCompleted(UploadResultType action, string errormessage, string md5)
        {
            var handle = UploadCompleted;
            handle?.Invoke(action, errormessage, md5);
        }
        #endregion

        /// <summary>
        /// Fraction reported at the start of each step, so progress moves in jumps of 0, 0.2, 0.5,
        /// 0.7 and 1 with nothing reported inside a step.
        /// </summary>
        private static readonly Dictionary<UploadPartType, double> ProgressDict =
        new Dictionary<UploadPartType, double> {
            { UploadPartType.CreateZipFile,0 },
            { UploadPartType.CheckInfo,0.2 },
            { UploadPartType.UploadZip,0.5  },
            { UploadPartType.AddAttatchmentInfo, 0.7 },
            { UploadPartType.Compeleted, 1},
        };

        public event UploadProgressEventHandle UploadProgress;

        protected virtual void OnUploadProgress(double progress)
        {
            var handle = UploadProgress;
            handle?.Invoke(progress);
        }

        /// <summary>
        /// Every enum value has an entry in the table, so the lookup finds a fraction for any step
        /// passed in.
        /// </summary>
        private void OnUploadProgress(UploadPartType type)
        {
            var progress = ProgressDict[type];
            OnUploadProgress(progress);
        }

        public event UploadStepEventHandle UploadStep;

        protected virtual void OnUploadStep(string step)
        {
            var handle = UploadStep;
            handle?.Invoke(step);
        }

        /// <summary>
        /// Status text shown for each step, raised through UploadStep.
        /// </summary>
        private static readonly Dictionary<UploadPartType, string> DescDict =
        new Dictionary<UploadPartType, string> {
            { UploadPartType.CreateZipFile,"正在创建zip包" },
            { UploadPartType.CheckInfo,"正在检查信息" },
            { UploadPartType.UploadZip,"正在上传文件"  },
            { UploadPartType.AddAttatchmentInfo, "正在添加信息" },
            { UploadPartType.Compeleted, "上传完成"},
        };

        private void OnUploadStep(UploadPartType type)
        {
            var step = DescDict[type];
            OnUploadStep(step);
        }

        /// <summary>
        /// Step most recently started; CancelUpload reads it to tell whether a file upload request
        /// is in flight.
        /// </summary>
        private UploadPartType Type { get; set; }

        #endregion

        #region 外部調用接口

        /// <summary>
        /// Starts the chain at CreateZipFile and clears any earlier cancellation. It returns at
        /// once; the outcome arrives through UploadCompleted, raised from the zip thread or from
        /// command callbacks.
        /// </summary>
        public void Upload(string name, string file)
        {
            _cancel = false;
            _name = name;
            _file = file;
            Upload(UploadPartType.CreateZipFile);
        }

        /// <summary>
        /// Only the upload step is aborted directly. During the other steps the flag takes effect
        /// when the pending command reports back, which raises Cancel instead of moving on.
        /// </summary>
        public void CancelUpload()
        {
            _cancel = true;
            if (Type == UploadPartType.UploadZip)
            {
                WebServer.Instance().CancelUploadRequests();
            }
        }

        #endregion

        #region 上传过程

        /// <summary>
        /// Each call raises the step text and progress before doing the work. Any exception thrown
        /// while starting a step is logged and reported as Failed with a generic message.
        /// </summary>
        private void Upload(UploadPartType type)
        {
            try
            {
                Type = type;
                OnUploadStep(type);
                OnUploadProgress(type);
                switch (type)
                {
                    case UploadPartType.CreateZipFile: CreateZipFile(); break;
                    case UploadPartType.CheckInfo:
                        {
                            var info = new FileInfo(_file);
                            // Size in megabytes rounded to two decimals; for example 3,670,016
                            // bytes divided by 1,048,576 gives 3.5.
                            var size = Math.Round(info.Length / Math.Pow(1024, 2), 2);
                            PostCheckAttatchmentFileCommand(_generalFile.Md5(), size);
                        }
                        break;
                    case UploadPartType.UploadZip:
                        {
                            // When the server already has the file, the upload is skipped and
                            // registration starts directly, so progress 0.5 and 0.7 are raised
                            // back to back and the URL from the check response is used.
                            if (_needUpload)
                                PostUploadZipFileCommand(_generalFile.ZipFile());
                            else
                                Upload(UploadPartType.AddAttatchmentInfo);
                        }
                        break;
                    case UploadPartType.AddAttatchmentInfo:
                        {
                            var info = new FileInfo(_file);
                            var ext = info.Extension;
                            // The registered name is the given name plus the source file's
                            // extension, for example "Lesson" and ".pdf" give "Lesson.pdf"; the
                            // size is sent in bytes, cast to int.
                            PostAddAttachmentInfoCommand(_generalFile.Md5(), _name + ext, _sourceFileUrl, info.Name, (int)info.Length);
                        }
                        break;
                    case UploadPartType.Compeleted:
                        OnUploadCompleted(UploadResultType.Successed, string.Empty, _generalFile.Md5());
                        break;
                    default:
                        return;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                OnUploadCompleted(UploadResultType.Failed, "上传出现异常",string.Empty);
            }
        }

        #region UploadPartType.CreateZipFile
        /// <summary>
        /// Zipping runs on a new thread so the caller is not blocked, and the rest of the chain is
        /// then started from that thread.
        /// </summary>
        private void CreateZipFile()
        {
            var thread = new Thread(() => CreateZipFileInThread(_file));
            thread.Start();
        }

        private void CreateZipFileInThread(string file)
        {
            try
            {
                // A null package means zip creation failed; Failed is raised and the chain stops
                // before any request is sent.
                _generalFile = DradarelGeneralFileManager.Instance().CreateFile(file);
                if (_generalFile == null)
                {
                    //创建压缩包失败
                    OnUploadCompleted(UploadResultType.Failed, "创建Zip包失败",string.Empty);
                    return;
                }
                Upload(UploadPartType.CheckInfo);
            }
            catch (Exception ex)
            {
                //创建压缩包失败
                LogHelper.WriteException(ex);
                OnUploadCompleted(UploadResultType.Failed, "创建Zip包出现异常",string.Empty);
            }
        }
        #endregion

        #region UploadPartType.CheckInfo
        private void PostCheckAttatchmentFileCommand(string md5, double size)
        {
            var cmd = new CommandOfCheckAttatchmentFile
            {
                UriParam = new CheckAttatchmentFileParams
                {
                    Md5 = md5,
                    FileSize = size
                }
            };
            cmd.NotifyResult += CheckAttatchmentFile_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Cancellation is checked before the result, so a cancelled run reports Cancel even when
        /// the check itself succeeded.
        /// </summary>
        private void CheckAttatchmentFile_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消",string.Empty);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(),string.Empty);
            }
            else
            {
                var model = (CheckPlanDesignModel)cmd.Model;
                // IsUpload true means the server lacks the file. When it is false, FileName
                // already holds the file's cloud address, which is used for registration.
                _needUpload = model.IsUpload;
                if (!model.IsUpload)//素材已经在云平台存在
                {
                    _sourceFileUrl = model.FileName;
                }
                Upload(UploadPartType.UploadZip);
            }
        }
        #endregion

        #region UploadPartType.UploadZip
        private void PostUploadZipFileCommand(string zipFile)
        {
            var cmd = new CommandOfUploadAttatchmentFile
            {
                DeliveryParam = zipFile
            };
            cmd.NotifyResult += UploadZipFile_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A successful upload's SourceFileUrl becomes the address that is registered in the next
        /// step.
        /// </summary>
        private void UploadZipFile_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消",string.Empty);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(),string.Empty);
            }
            else
            {
                var model = (UploadCourseModel)cmd.Model;
                _sourceFileUrl = model.SourceFileUrl;
                Upload(UploadPartType.AddAttatchmentInfo);
            }
        }
        #endregion

        #region UploadPartType.AddAttatchmentInfo
        /// <summary>
        /// LearnOrTeachType comes from type, which the call in this class leaves at its default of
        /// 3.
        /// </summary>
        private void PostAddAttachmentInfoCommand(string md5, string name, string fileNameUrl, string sourceFileName, int fileSize, int type = 3)
        {
            var cmd = new CommandOfAddAttachments
            {
                DeliveryParam = new AddPlanDesignInfoParams
                {
                    Guid = md5,//对应的云平台地址bhao md5
                    FileName = fileNameUrl,//云平台地址
                    Name = name,//课件名
                    FileSize = fileSize,//文件单位(B)
                    SourceFileName = sourceFileName,//文件来源名
                    LearnOrTeachType = type
                }
            };
            cmd.NotifyResult += AddAttachmentInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// This is the last server step. Success moves to Compeleted, which raises Successed with
        /// the package MD5 and full progress.
        /// </summary>
        private void AddAttachmentInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消",string.Empty);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(),string.Empty);
            }
            else
            {
                Upload(UploadPartType.Compeleted);
            }
        }
        #endregion

        #endregion
    }
}
