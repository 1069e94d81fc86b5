namespace VeldaRel.Business
{
    using CefSharp;
    using VeldaRel;
    using VeldaRel.Bridger;
    using VeldaRel.Business.Model;
    using VeldaRel.Common;
    using VeldaRel.Log;
    using VeldaRel.Pages.Common;
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Holds four shared HttpClient instances: a plain one, a token-bearing one, and two upload
    /// clients that target UploadAddress with their own timeouts. All state is static, so the whole
    /// app shares one login token.
    /// </summary>
    public class WebServer
    {
        private static HttpClient _httpClientWithToken;
        private static HttpClient _httpClientWithoutToken;
        private static HttpClient _uploadHttpClient;
        private static HttpClient _uploadPictureHttpClient;

        private const int BufferSize = 1024;

        public static void SetServerUrl(string url)
        {
            // Pending calls are cancelled before the clients are replaced. The new clients read
            // ServerUrl from the config, because an HttpClient's BaseAddress cannot be changed
            // once it has sent a request. The upload clients are not rebuilt here.
            HttpClientWithoutToken(false).CancelPendingRequests();
            HttpClientWithToken(false).CancelPendingRequests();

            HttpClientWithoutToken(true);
            HttpClientWithToken(true);
        }

        private static HttpClient HttpClientWithToken(bool needNew = false)
        {
            if (_httpClientWithToken != null && !needNew) return _httpClientWithToken;

            _httpClientWithToken = new HttpClient
            {
                BaseAddress = new Uri(App.UserConfigInfos().ServerUrl),
                MaxResponseContentBufferSize = BufferSize * BufferSize,
                Timeout = TimeSpan.FromSeconds(SiteConst.SerivceTimeout),
            };

            _httpClientWithToken.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The Token header is added only when the client is rebuilt on purpose. A first lazy
            // creation through the default argument carries no token until a login sets one.
            if (needNew && !string.IsNullOrWhiteSpace(App.UserConfigInfos().Token))
            {
                _httpClientWithToken.DefaultRequestHeaders.Add("Token", App.UserConfigInfos().Token);
            }

            return _httpClientWithToken;
        }

        private static HttpClient HttpClientWithoutToken(bool needNew = false)
        {
            if (_httpClientWithoutToken != null && !needNew) return _httpClientWithoutToken;

            _httpClientWithoutToken = new HttpClient
            {
                BaseAddress = new Uri(App.UserConfigInfos().ServerUrl),
                MaxResponseContentBufferSize = BufferSize * BufferSize,
                Timeout = TimeSpan.FromSeconds(SiteConst.SerivceTimeout)
            };
            _httpClientWithoutToken.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return _httpClientWithoutToken;
        }

        public static void CreateHttpClientToken()
        {
            HttpClientWithToken(true);
        }

        /// <summary>
        /// Rebuilds both upload clients so they carry the token now held in the config.
        /// </summary>
        public static void CreateUploadHttpClient()
        {
            UploadHttpClient(true);
            UploadPictureHttpClient(true);
        }

        /// <summary>
        /// Picks one of four paths by request type and WithoutToken. Only the token paths retry
        /// after a 401 or ask the user after a 504.
        /// </summary>
        public static async Task<string> CallService(CommandRequest request)
        {
            string message;
            if (request.Type == RequestType.Get)
            {
                message = request.WithoutToken ? await DoGetWithoutToken(request.Uri()) : await DoGet(request.Uri());
            }
            else
            {
                message = request.WithoutToken ? await DoPostWithoutToken(request.Uri(), request.PostParam()) : await DoPost(request.Uri(), request.PostParam());
            }

            return message;
        }

        public static async Task<string> DoGet(string uri)
        {
            var client = HttpClientWithToken();
            HttpResponseMessage response = await client.GetAsync(uri);
            var status = response.StatusCode;
            // A 401 triggers one silent login and one retry on the same client, whose Token header
            // the login has just replaced. If the login fails, or the retry fails again, that
            // response body is returned as is.
            if (status == HttpStatusCode.Unauthorized)
            {
                var bret = await QuietLogin();
                if (bret)
                    response = await client.GetAsync(uri);
            }
            else if (status == HttpStatusCode.GatewayTimeout)
            {
                // A 504 is treated as a disconnect. The question goes through the dispatcher
                // because this may run off the UI thread and the box needs the main window as its
                // owner; Invoke blocks until the user answers. Declining returns DisconnectedFlag
                // in place of a response body, so callers must test for that string.
                bool boxret = false;
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    boxret = UserMessageBox.Show(Application.Current.MainWindow, SiteConst.DisconnectedFlag + "\r\n是否重新登录。",
                        "下线通知", false, true);
                }));
                if (boxret == true)
                {
                    var bret = await QuietLogin();
                    if (bret)
                        response = await client.GetAsync(uri);
                }
                else
                {
                    return SiteConst.DisconnectedFlag;
                }
            }

            return await response.Content.ReadAsStringAsync();
        }

        public static async Task<string> DoGetWithoutToken(string uri)
        {
            HttpClient client = HttpClientWithoutToken();
            HttpResponseMessage response = await client.GetAsync(uri);
            return await response.Content.ReadAsStringAsync();
        }

        public static async Task<string> DoPost(string uri, object param)
        {
            var client = HttpClientWithToken();
            HttpResponseMessage response = await client.PostAsJsonAsync(uri, param);
            var status = response.StatusCode;
            if (status == HttpStatusCode.Unauthorized)
            {
                var bret = await QuietLogin();
                if (bret)
                    response = await client.PostAsJsonAsync(uri, param);
            }
            else if (status == HttpStatusCode.GatewayTimeout)
            {
                // Same disconnect handling as in DoGet: declining returns DisconnectedFlag instead
                // of a body.
                bool boxret = false;
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    boxret = UserMessageBox.Show(Application.Current.MainWindow, SiteConst.DisconnectedFlag + "\r\n是否重新登录。",
                        "下线通知", false, true);
                }));
                if (boxret == true)
                {
                    var bret = await QuietLogin();
                    if (bret)
                        response = await client.PostAsJsonAsync(uri, param);
                }
                else
                {
                    return SiteConst.DisconnectedFlag;
                }
            }

            return await response.Content.ReadAsStringAsync();
        }

        public static async Task<string> DoPostWithoutToken(string uri, object param)
        {
            HttpClient client = HttpClientWithoutToken();
            HttpResponseMessage response = await client.PostAsJsonAsync(uri, param);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Agency accounts log in through LoginByThird and others through LoginBySoft2. A
        /// successful login refreshes the Token header on the token client and both upload clients.
        /// </summary>
        private static async Task<bool> QuietLogin()
        {
            ClientResult<AccountModel> clientResult;
            if (App.UserConfigInfos().IsAgencyLogin)
            {
                clientResult = await LoginByThirdInQuiet();
                if (clientResult != null && clientResult.Result != null)
                    return true;

                return false;
            }
            else
            {
                clientResult = await LoginInQuiet();
                return clientResult != null && clientResult.Success;
            }
        }

        private static async Task<ClientResult<AccountModel>> LoginInQuiet()
        {
            try
            {
                var requestUri = "api/Account/LoginBySoft2?" + "account=" + DradarelStringConverter.GetUrlUtf8String(App.UserConfigInfos().AuthenAccount) +
                    "&password=" + FunConst.GetPasswordConverterString(App.UserConfigInfos().Password) +
                    "&softtype=5&devicetoken=" + DeviceManager.UniqueId();
                // The login goes through the token-less client, which has no 401 or 504 handling,
                // so a failing login cannot loop back into QuietLogin.
                var retstr = await DoGetWithoutToken(requestUri);
                ClientResult<AccountModel> clientResult = JsonConvert.DeserializeObject<ClientResult<AccountModel>>(retstr);
                if (clientResult != null && clientResult.Success)
                {
                    // Remove comes before Add because Add appends another value to an existing
                    // header, and the server would then receive two Token values. The same token
                    // also goes into the config so that any client rebuilt later with needNew
                    // picks it up.
                    HttpClientWithToken().DefaultRequestHeaders.Remove("Token");
                    HttpClientWithToken().DefaultRequestHeaders.Add("Token", clientResult.Result.Token);

                    UploadHttpClient().DefaultRequestHeaders.Remove("Token");
                    UploadHttpClient().DefaultRequestHeaders.Add("Token", clientResult.Result.Token);

                    UploadPictureHttpClient().DefaultRequestHeaders.Remove("Token");
                    UploadPictureHttpClient().DefaultRequestHeaders.Add("Token", clientResult.Result.Token);
                    App.UserConfigInfos().Token = clientResult.Result.Token;
                }

                return clientResult;
            }
            catch (Exception ex)
            {
                // Network and JSON errors become a failed result instead of an exception, so
                // QuietLogin reports false and the caller returns the original response.
                LogHelper.WriteException(ex);
                var errmsg = ExceptionHandler.GetErrorMessage(ex);

                ClientResult<AccountModel> clientResult = new ClientResult<AccountModel>
                {
                    Success = false,
                    Message = errmsg,
                    Result = null,
                };

                return clientResult;
            }
        }

        private static async Task<ClientResult<AccountModel>> LoginByThirdInQuiet()
        {
            try
            {
                var requestUri = string.Format("api/Account/LoginByThird?thirdcode={0}&account={1}&password={2}&softtype=5&devicetoken={3}",
                    DradarelStringConverter.GetUrlUtf8String(App.UserConfigInfos().AgencyCode),
                    DradarelStringConverter.GetUrlUtf8String(App.UserConfigInfos().AgencyAccount),
                    FunConst.GetPasswordConverterString(App.UserConfigInfos().AgencyPassword),
                     DeviceManager.UniqueId());
                var retstr = await DoGetWithoutToken(requestUri);
                ClientResult<AccountModel> clientResult = JsonConvert.DeserializeObject<ClientResult<AccountModel>>(retstr);
                // A body that deserializes to null is passed on as null, and QuietLogin treats
                // that as a failed login.
                if (clientResult == null)
                    return null;

                if (clientResult.Success && clientResult.Result != null)
                {
                    HttpClientWithToken().DefaultRequestHeaders.Remove("Token");
                    HttpClientWithToken().DefaultRequestHeaders.Add("Token", clientResult.Result.Token);

                    UploadHttpClient().DefaultRequestHeaders.Remove("Token");
                    UploadHttpClient().DefaultRequestHeaders.Add("Token", clientResult.Result.Token);

                    UploadPictureHttpClient().DefaultRequestHeaders.Remove("Token");
                    UploadPictureHttpClient().DefaultRequestHeaders.Add("Token", clientResult.Result.Token);
                    App.UserConfigInfos().Token = clientResult.Result.Token;
                }

                return clientResult;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                var errmsg = ExceptionHandler.GetErrorMessage(ex);

                ClientResult<AccountModel> clientResult = new ClientResult<AccountModel>
                {
                    Success = false,
                    Message = errmsg,
                    Result = null
                };

                return clientResult;
            }
        }

        private static HttpClient UploadHttpClient(bool needNew = false)
        {
            if (_uploadHttpClient != null && !needNew) return _uploadHttpClient;

            _uploadHttpClient = new HttpClient
            {
                BaseAddress = new Uri(App.UserConfigInfos().UploadAddress),
                MaxResponseContentBufferSize = BufferSize * BufferSize,
                Timeout = TimeSpan.FromSeconds(SiteConst.UploadFileTimeout)
            };
            _uploadHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (needNew && !string.IsNullOrWhiteSpace(App.UserConfigInfos().Token))
            {
                _uploadHttpClient.DefaultRequestHeaders.Add("Token", App.UserConfigInfos().Token);
            }

            return _uploadHttpClient;
        }

        private static HttpClient UploadPictureHttpClient(bool needNew = false)
        {
            if (_uploadPictureHttpClient != null && !needNew) return _uploadPictureHttpClient;

            _uploadPictureHttpClient = new HttpClient
            {
                BaseAddress = new Uri(App.UserConfigInfos().UploadAddress),
                MaxResponseContentBufferSize = BufferSize * BufferSize,
                Timeout = TimeSpan.FromSeconds(SiteConst.UploadPictureTimeout)
            };
            _uploadPictureHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (needNew && !string.IsNullOrWhiteSpace(App.UserConfigInfos().Token))
            {
                _uploadPictureHttpClient.DefaultRequestHeaders.Add("Token", App.UserConfigInfos().Token);
            }

            return _uploadPictureHttpClient;
        }

        public static async Task<string> UploadCourse(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadFile");
            return reuri;
        }

        public static async Task<string> UploadCourseExtInfo(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadCourseExtendInformation");
            return reuri;
        }

        public static async Task<string> UploadQuestion(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadCloudQuestion");
            return reuri;
        }

        public static async Task<string> UploadImage(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadQuestionImage/");
            return reuri;
        }

        public static async Task<string> UploadAnswerImage(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadAnswer/");
            return reuri;
        }

        public static async Task<string> UploadAnswerFile(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadSubjectiveQuestion/");
            return reuri;
        }

        public static async Task<string> UploadNotationFile(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadNotation/");
            return reuri;
        }

        public static async Task<string> UploadPlanFile(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadLearnPlan/");
            return reuri;
        }

        public static async Task<string> UploadDesignFile(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadTeachDesign/");
            return reuri;
        }

        public static async Task<string> UploadActivityFile(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadClassActivity/");
            return reuri;
        }

        private static async Task<string> UploadFile(string path, string relativeUri)
        {
            HttpClient client = UploadHttpClient();

            // FileShare.Read lets other readers open the file while it is being sent. The part
            // named "filename" carries the full path as its file name.
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.Read, BufferSize,
                useAsync: true);
            StreamContent streamContent = new StreamContent(fs, BufferSize);
            MultipartFormDataContent formContent = new MultipartFormDataContent
            {
                { new StringContent("Me"), "submitter" },
                { streamContent, "filename", path },
            };

            Uri requestUri = new Uri(client.BaseAddress, relativeUri);
            HttpResponseMessage response = await client.PostAsync(requestUri, formContent);
            if (response == null)
            {
                fs.Dispose();
                return null;
            }

            var status = response.StatusCode;
            if (status == HttpStatusCode.Unauthorized)
            {
                fs.Dispose();
                var bret = await QuietLogin();
                // A StreamContent can be sent only once and its stream was disposed above, so the
                // retry reopens the file and builds a new multipart body.
                if (bret)
                {
                    fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                                    FileShare.Read, BufferSize,
                                    useAsync: true);
                    streamContent = new StreamContent(fs, BufferSize);
                    formContent = new MultipartFormDataContent
                    {
                        { new StringContent("Me"), "submitter" },
                        { streamContent, "filename", path },
                    };
                    response = await client.PostAsync(requestUri, formContent);
                }
            }
            else if (status == HttpStatusCode.GatewayTimeout)
            {
                // Starts as No, so closing the box without choosing counts as declining the login.
                MessageBoxResult boxret = MessageBoxResult.No;
                fs.Dispose();
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    boxret = MessageBox.Show(Application.Current.MainWindow, SiteConst.DisconnectedFlag + "\r\n是否重新登录。",
                        "下线通知", MessageBoxButton.YesNo, MessageBoxImage.None);
                }));
                if (MessageBoxResult.Yes == boxret)
                {
                    var bret = await QuietLogin();
                    if (bret)
                    {
                        fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                                                FileShare.Read, BufferSize,
                                                useAsync: true);
                        streamContent = new StreamContent(fs, BufferSize);
                        formContent = new MultipartFormDataContent
                        {
                            { new StringContent("Me"), "submitter" },
                            { streamContent, "filename", path },
                        };
                        response = await client.PostAsync(requestUri, formContent);
                    }
                }
                else
                {
                    return SiteConst.DisconnectedFlag;
                }
            }

            // The stream is closed only after the send has completed, because the content reads
            // from it during PostAsync.
            fs.Dispose();
            return await response.Content.ReadAsStringAsync();
        }

        public static void CancelRequests()
        {
            HttpClientWithoutToken().CancelPendingRequests();
            HttpClientWithToken().CancelPendingRequests();
            UploadHttpClient().CancelPendingRequests();
            UploadPictureHttpClient().CancelPendingRequests();

            // After cancelling, all four clients are rebuilt. The token and upload clients take
            // the token now held in the config.
            HttpClientWithoutToken(true);
            HttpClientWithToken(true);
            UploadHttpClient(true);
            UploadPictureHttpClient(true);
        }

        public static void CloseTokenHttpClient()
        {
            HttpClientWithToken().CancelPendingRequests();
            UploadHttpClient().CancelPendingRequests();
            UploadPictureHttpClient().CancelPendingRequests();

            // With the fields nulled, the next access builds fresh clients through the lazy path,
            // which adds no Token header. Token calls therefore go out without one until
            // CreateHttpClientToken or a quiet login runs.
            _httpClientWithToken = null;
            _uploadHttpClient = null;
            _uploadPictureHttpClient = null;
        }

        public static void Dispose()
        {
            // Pending calls are cancelled before disposal, so awaiting callers end as cancelled
            // rather than on a disposed client.
            HttpClientWithoutToken().CancelPendingRequests();
            HttpClientWithToken().CancelPendingRequests();
            UploadHttpClient().CancelPendingRequests();
            UploadPictureHttpClient().CancelPendingRequests();

            HttpClientWithoutToken().Dispose();
            HttpClientWithToken().Dispose();
            UploadHttpClient().Dispose();
            UploadPictureHttpClient().Dispose();
        }
    }
}
