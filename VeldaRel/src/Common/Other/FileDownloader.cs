/*
 * Downloads an update package over HTTP into a staging file and reports progress and the outcome
 * through the DownloadProgress and DownloadCompleted events. DownFile runs on the caller's thread
 * until the response headers arrive, then hands the body copy to a thread-pool work item. Progress
 * and completion events raised after that point therefore arrive on a pool thread. Write streams
 * the body into _filePath. CopyFile then overwrites the package at the second location, but only
 * when a file already exists there. CancelDownload sets a flag that the copy loop checks between
 * chunks.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using VeldaRel.Common.Const;
using VeldaRel.Common.Helper;

namespace VeldaRel.Common.Other
{
    public class FileDownloader
    {
        private const string ErrorNullUrl = "文件下载地址为空。";
        private const string ErrorNotFreeSpace = "系统磁盘空间不足，请清理后重新下载。";
        /// <summary>
        /// This is public so handlers can tell a cancel from a real success, because the cancel
        /// path raises DownloadCompleted with true and this text.
        /// </summary>
        public const string ErrorCancelDownload = "取消下载。";
        private const string ErrorCreateFileStreamFailed = "创建文件流失败。";
        private const string ErrorDownloadException = "下载中出现异常。";
        private const string ErrorStreamException = "读写文件流出现异常。";
        private const string ErrorCopyFile = "覆盖用户更新包失败。";

        /// <summary>
        /// _filePath starts at the staging location, and each DownFile resets it there. After a
        /// successful copy, CopyFile points it at the installed package path, which FilePath then
        /// returns.
        /// </summary>
        private string _filePath = SitePathConst.PackDirectoryPath2 + SitePathConst.PackName;
        private bool _cancel;

        public string FilePath()
        {
            return _filePath;
        }

        public void DownFile(string url)
        {
            // The flag is cleared on every call so that an earlier CancelDownload cannot abort
            // this download.
            _cancel = false;
            _filePath = SitePathConst.PackDirectoryPath2 + SitePathConst.PackName;
            OnDownloadProgress(0);
            if (string.IsNullOrWhiteSpace(url))
            {
                OnDownloadCompleted(false, ErrorNullUrl);
                return;
            }

            // Any staging file left from an earlier run is deleted first. A failed delete is only
            // logged, and the download continues.
            Clean();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = SiteConst.DownPackTimeout;
                request.KeepAlive = false; //是否连接建立  
                // GetResponse blocks the calling thread until the headers arrive or
                // SiteConst.DownPackTimeout expires.
                var response = (HttpWebResponse)request.GetResponse();
                // The declared length is captured here and is later used as the divisor for every
                // progress ratio.
                var maximum = response.ContentLength;
                ThreadPool.QueueUserWorkItem(obj =>
                {
                    try
                    {
                        Write(response, maximum);
                    }
                    catch (Exception ex)
                    {
                        // This particular HRESULT is reported with the not-enough-space message.
                        // Any other failure while writing is logged and reported as a stream
                        // error.
                        if (System.Runtime.InteropServices.Marshal.GetHRForException(ex) == -2147024784)
                        {
                            OnDownloadCompleted(false, ErrorNotFreeSpace);
                            return;
                        }
                        OnDownloadCompleted(false, ErrorStreamException);
                        Log.LogHelper.WriteException(ex);
                    }
                },
                  null);
            }
            catch (Exception ex)
            {
                // The same HRESULT check applies while the request and response are being set up.
                // Other failures at this stage are reported as a download exception.
                if (System.Runtime.InteropServices.Marshal.GetHRForException(ex) == -2147024784)
                {
                    OnDownloadCompleted(false, ErrorNotFreeSpace);
                    return;
                }
                OnDownloadCompleted(false, ErrorDownloadException);
                Log.LogHelper.WriteException(ex);
            }
        }

        private void Write(HttpWebResponse response, long maximum)
        {
            // The declared length is compared with DeviceManager.GetCDiscFreeSpace before anything
            // is written, so a failed check leaves no file behind.
            var overflow = NeedMoreSpace(response);
            if (overflow)
            {
                OnDownloadCompleted(false, ErrorNotFreeSpace);
                return;
            }
            var stream = response.GetResponseStream();
            if (stream == null)
            {
                OnDownloadCompleted(false, ErrorCreateFileStreamFailed);
                return;
            }
            using (stream)
            {
                var fileStream = CreateFileStream(_filePath);
                if (fileStream == null)
                {
                    OnDownloadCompleted(false, ErrorCreateFileStreamFailed);
                    return;
                }
                using (fileStream)
                {
                    // The body is copied in 1024-byte chunks, and the running total is reported as
                    // a fraction after each write. For example, 512000 of 1024000 bytes gives 0.5.
                    var bytes = new byte[1024];
                    long current = 0;
                    var size = stream.Read(bytes, 0, bytes.Length);
                    while (size > 0)
                    {
                        // The cancel flag is checked after a chunk is read and before it is
                        // written, so that chunk is dropped. The partial file stays on disk until
                        // the next DownFile calls Clean.
                        if (_cancel)
                        {
                            OnDownloadCompleted(true, ErrorCancelDownload);
                            break;
                        }
                        fileStream.Write(bytes, 0, size);
                        current += size;
                        var percentage = (double)current / maximum;
                        OnDownloadProgress(percentage);
                        size = stream.Read(bytes, 0, bytes.Length);
                    }
                }
            }
            // Only an uncancelled download reaches CopyFile. The early returns above have already
            // raised a failed completion.
            if (!_cancel)
            {
                CopyFile();
            }
        }

        private void CopyFile()
        {
            // The installed package is overwritten only if it already exists. Otherwise _filePath
            // keeps pointing at the staging file, and success is still reported.
            var realFile = SitePathConst.PackDirectoryPath + SitePathConst.PackName;
            if (File.Exists(realFile))
            {
                try
                {
                    File.Copy(_filePath, realFile, true);
                    _filePath = realFile;
                }
                catch (Exception ex)
                {
                    Log.LogHelper.WriteException(ex);
                    OnDownloadCompleted(false, ErrorCopyFile + ex.Message);
                    return;
                }
            }
            OnDownloadCompleted(true, "");
        }

        public void CancelDownload()
        {
            _cancel = true;
        }

        private bool NeedMoreSpace(WebResponse response)
        {
            try
            {
                var size = response.ContentLength;
                var space = DeviceManager.GetCDiscFreeSpace();
                return size > space;
            }
            catch (Exception)
            {
                // If reading the length or the free space throws, the file is treated as fitting
                // and the download goes ahead.
                return false;
            }
        }

        private void Clean()
        {
            try
            {
                File.Delete(_filePath);
            }
            catch (Exception ex)
            {
                Log.LogHelper.WriteException(ex);
            }
        }

        private FileStream CreateFileStream(string filePath)
        {
            try
            {
                var stream = new FileStream(filePath, FileMode.Create);
                return stream;
            }
            catch (Exception )
            {
                // This returns null instead of throwing, and Write reports null as a file-stream
                // failure.
                return null;
            }
        }

        #region DownloadCompleted
        public event DownloadCompletedEventHandler DownloadCompleted;

        protected virtual void OnDownloadCompleted(bool successed, string errorDescription)
        {
            // The delegate is copied first, so a handler removed between the check and the call
            // cannot cause a null invocation.
            var handler = DownloadCompleted;
            if (handler != null) handler(successed, errorDescription);
        }
        #endregion

        #region DownloadProgress
        public event DownloadProgressEventHandler DownloadProgress;

        protected virtual void OnDownloadProgress(double percentage)
        {
            var handler = DownloadProgress;
            if (handler != null) handler(percentage);
        }
        #endregion
    }
}
