using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Video;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Views.Common.VideoImport
{
    /// <summary>
    /// 视频导入：把视频文件交给视频云导入，生成本地课件。导入开始后不能取消。
    /// </summary>
    public partial class ImportVideoWindow
    {
        /// <summary>
        /// One client is shared by all requests, which are sent from the import thread.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Suc stays false unless the import completes successfully.
        /// </summary>
        private readonly ImportResult _ret = new ImportResult();
        private readonly string _file;
        private DradarelBaiduVideo _video;
        private DradarelHttpClient _httpClient;
        private DradarelBaiduVideoImportTask _task;
        private bool _started;

        private ImportVideoWindow(string file)
        {
            InitializeComponent();
            _file = file;
            Loaded += ImportVideoWindow_Loaded;
        }

        /// <summary>
        /// 模态导入，窗口关闭后返回结果；失败时 Suc 为 false。
        /// </summary>
        public static ImportResult Import(Window owner, string file)
        {
            var w = new ImportVideoWindow(file) { Owner = owner };
            w.ShowDialog();
            // ShowDialog returns only after Finish has closed the window, so _ret is final here.
            return w._ret;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ImportVideoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again; the import is started once.
            if (_started) return;
            _started = true;

            // The login flow fills this in. Without it nothing is created and the window closes at
            // once.
            var playSet = PublicBusiness.PlaySet;
            if (playSet == null)
            {
                Fail("未获取到视频云参数。");
                return;
            }

            // Handlers are attached before Init and Import, so events raised from either already
            // have a receiver.
            _httpClient = new DradarelHttpClient();
            _httpClient.SendHttpRequest += HttpClient_SendHttpRequest;

            _video = new DradarelBaiduVideo();
            _video.ImportStateChanged += Video_ImportStateChanged;
            _video.ImportProgressChanged += Video_ImportProgressChanged;
            _video.ImportCompleted += Video_ImportCompleted;
            _video.SetAppId(playSet.AppId);
            _video.SetAccessKey(playSet.AK);
            _video.SetSecretKey(playSet.SK);
            _video.SetBucket(playSet.Bucket);
            _video.SetMediaCloudApiUrl(playSet.MediaCloudAPIUrl);
            _video.SetBosUrl(playSet.BaiduBOSUrl);
            _video.SetTranscodePipeline(playSet.TranscodePipeLine);

            // Any nonzero return code is an error and is shown to the user.
            int ret = _video.Init(_httpClient, App.LocalDradarelCourseManager());
            if (ret != 0)
            {
                Fail(string.Format("初始化视频导入失败:{0}", ret));
                return;
            }

            // A null task closes the window before SetFileName is reached.
            _task = _video.CreateImportTask();
            if (_task == null)
            {
                Fail("创建视频导入任务失败。");
                return;
            }
            _task.SetFileName(_file);
            ret = _video.Import(_task);
            if (ret != 0)
            {
                Fail(string.Format("导入视频失败:{0}", ret));
            }
        }

        private int Video_ImportStateChanged(DradarelBaiduVideoImportTask task, string stateDescription)
        {
            StateTextBlock.Text = stateDescription;
            return 0;
        }

        private int Video_ImportProgressChanged(DradarelBaiduVideoImportTask task, float progress)
        {
            ProgressBar.Value = progress;
            // progress is a fraction and {0:P} multiplies by 100, so 0.256 shows as 25.60 %.
            ProgressTextBlock.Text = string.Format("{0:P}", progress);
            return 0;
        }

        private int Video_ImportCompleted(DradarelBaiduVideoImportTask task, bool suc, string errorDescription)
        {
            if (suc)
            {
                _ret.Suc = true;
                // The course is taken while the task is still alive; Finish disposes the task
                // afterwards.
                _ret.DradarelCourse = task.Course();
            }
            else
            {
                Toaster.Toast("导入视频失败:" + errorDescription);
            }
            // The importer is released after this callback has returned to the native side.
            Dispatcher.BeginInvoke(new Action(Finish));
            return 0;
        }

        private void Fail(string msg)
        {
            // Fail closes the window at once, and _ret stays unsuccessful.
            Toaster.Toast(msg);
            Finish();
        }

        private void Finish()
        {
            // Handlers are removed before disposal, so no later callback reaches this window.
            if (_video != null)
            {
                _video.ImportStateChanged -= Video_ImportStateChanged;
                _video.ImportProgressChanged -= Video_ImportProgressChanged;
                _video.ImportCompleted -= Video_ImportCompleted;
            }
            // Any of these may still be null when Fail ran before it was created.
            _task?.Dispose();
            _video?.Dispose();
            _httpClient?.Dispose();
            Close();
        }

        /// <summary>
        /// 视频云的网络请求由本地完成：请求体按 ContentType 组成（File 时 Content 是文件路径），
        /// 应答正文放入 Content，ResponseKeyArray 列出的应答头放入 Dictionary，非 2xx 时 ErrorCode 为状态码。
        /// 由导入线程调用，不经过界面线程。
        /// </summary>
        private DradarelHttpResponse HttpClient_SendHttpRequest(DradarelHttpRequest request)
        {
            var response = _httpClient.CreateResponse();
            try
            {
                // The two address parts are joined with no separator, so one of them must supply
                // the slash.
                var message = new HttpRequestMessage(ToHttpMethod(request.Method()),
                    request.BaseAddress() + request.RelativeAddress());
                // Any other content type leaves Content null, and no body is sent.
                switch (request.ContentType())
                {
                    case DradarelHttpContentType.DradarelHttpContentTypeFile:
                        // For File, the Content string is a path, and the whole file is read into
                        // memory.
                        message.Content = new ByteArrayContent(File.ReadAllBytes(request.Content()));
                        break;
                    case DradarelHttpContentType.DradarelHttpContentTypeJson:
                        message.Content = new StringContent(request.Content() ?? string.Empty, Encoding.UTF8, "application/json");
                        break;
                    case DradarelHttpContentType.DradarelHttpContentTypeParam:
                        message.Content = new StringContent(request.Content() ?? string.Empty, Encoding.UTF8, "application/x-www-form-urlencoded");
                        break;
                    case DradarelHttpContentType.DradarelHttpContentTypeStandardHttp:
                        message.Content = new StringContent(request.Content() ?? string.Empty, Encoding.UTF8);
                        break;
                }
                for (int i = 0; i < request.HeadCount(); i++)
                {
                    using (var head = request.Head(i))
                    {
                        // A null header entry is skipped.
                        if (head == null) continue;
                        // Content-Type, Content-Length, Content-MD5 ... belong to the body.
                        if (!message.Headers.TryAddWithoutValidation(head.Key(), head.Value()) && message.Content != null)
                        {
                            // Content headers are removed first because StringContent already sets
                            // Content-Type, and adding again would give two values. Without a body
                            // such headers are dropped.
                            message.Content.Headers.Remove(head.Key());
                            message.Content.Headers.TryAddWithoutValidation(head.Key(), head.Value());
                        }
                    }
                }

                // Send blocks the import thread until the reply arrives, and the body is also read
                // synchronously.
                using (var reply = Http.Send(message))
                {
                    response.SetContent(reply.Content.ReadAsStringAsync().Result);
                    if (!reply.IsSuccessStatusCode)
                    {
                        // Only non-2xx replies set ErrorCode, such as "404", and the body is still
                        // passed on.
                        response.SetErrorCode(((int)reply.StatusCode).ToString());
                    }
                    using (var keys = request.ResponseKeyArray())
                    {
                        // The dictionary is set only when the request names response keys.
                        if (keys != null && keys.Count() > 0)
                        {
                            using (var dict = _httpClient.CreateJsonDictionary())
                            {
                                for (int i = 0; i < keys.Count(); i++)
                                {
                                    var key = keys.Item(i);
                                    IEnumerable<string> values;
                                    // A key is looked up in the reply headers first, then in the
                                    // content headers. Absent keys are left out, and several
                                    // values are joined, so "a" and "b" become "a,b".
                                    if (reply.Headers.TryGetValues(key, out values) || reply.Content.Headers.TryGetValues(key, out values))
                                    {
                                        dict.Insert(key, string.Join(",", values));
                                    }
                                }
                                response.SetDictionary(dict);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                // A file, transport or read error reports the exception message as ErrorCode.
                response.SetErrorCode(ex.Message);
            }
            finally
            {
                // The request is disposed here whatever the outcome, so it must not be used after
                // this call.
                request.Dispose();
            }
            // The returned response goes to the native side with a reference of its own; the
            // wrapper keeps and later drops the one CreateResponse gave.
            DradarelRef.AddRef(response.Ptr());
            return response;
        }

        private static HttpMethod ToHttpMethod(DradarelHttpMethod method)
        {
            // Any unlisted method falls back to GET.
            switch (method)
            {
                case DradarelHttpMethod.DradarelHttpMethodPut:
                    return HttpMethod.Put;
                case DradarelHttpMethod.DradarelHttpMethodPost:
                    return HttpMethod.Post;
                case DradarelHttpMethod.DradarelHttpMethodDelete:
                    return HttpMethod.Delete;
                case DradarelHttpMethod.DradarelHttpMethodHead:
                    return HttpMethod.Head;
                default:
                    return HttpMethod.Get;
            }
        }
    }
}
