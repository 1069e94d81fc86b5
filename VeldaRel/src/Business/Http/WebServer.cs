/*
 * Sends the app's HTTP calls to the service and the upload server through four lazily built
 * HttpClient instances held by one shared WebServer. Requests arrive through CallService or the
 * Do* methods, or through the Upload* wrappers, which lead into UploadFile for files on disk and
 * UploadStream for in-memory pictures. When a token call answers 401, a silent login stores the
 * new token in UserConfigInfos, rewrites the Token header on the three token clients and repeats
 * the request once. A 504 first asks the user on the UI thread whether to log in again. Clients
 * are rebuilt from UserConfigInfos on demand, so the server address, upload address and token must
 * be set there before any rebuild runs.
 */
namespace VeldaRel.Business.Http
{
    using VeldaRel.Bridger.Common;
    using VeldaRel.Business.Cmd;
    using VeldaRel.Business.Model;
    using VeldaRel.Common.Config;
    using VeldaRel.Common.Const;
    using VeldaRel.Common.Helper;
    using VeldaRel.Common.Other;
    using VeldaRel.Log;
    using VeldaRel.Views.Common.Messge;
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
    /// clients that target UploadAddress with their own timeouts. One shared instance, so the whole
    /// app shares one login token.
    /// </summary>
    public class WebServer
    {
        /// <summary>
        /// Process-wide instance, created on the first call to Instance and then reused by every
        /// caller.
        /// </summary>
        private static WebServer _webServer;

        public static WebServer Instance()
        {
            // The ?? returns the stored instance when it exists; otherwise it creates one, stores
            // it and returns that one.
            return _webServer ?? (_webServer = new WebServer());
        }

        /// <summary>
        /// Each field stays null until its accessor first runs, and is replaced whenever that
        /// accessor is called with needNew set to true.
        /// </summary>
        private HttpClient _httpClientWithToken;
        private HttpClient _httpClientWithoutToken;
        private HttpClient _uploadHttpClient;
        private HttpClient _uploadPictureHttpClient;

        /// <summary>
        /// Used as the stream and file buffer size, and squared (1024 * 1024 = 1,048,576 bytes) as
        /// the largest response body a client will buffer before the read fails.
        /// </summary>
        private const int BufferSize = 1024;

        /// <summary>
        /// The url argument is not read; the rebuilt clients take their base address from
        /// UserConfigInfos.Instance().ServerUrl, so that setting must already hold the new address.
        /// </summary>
        public void SetServerUrl(string url)
        {
            // Pending calls on the old clients are cancelled first, so their awaiting callers end
            // as cancelled instead of waiting on the replaced instances.
            HttpClientWithoutToken(false).CancelPendingRequests();
            HttpClientWithToken(false).CancelPendingRequests();

            // The rebuild with needNew re-adds the Token header from the stored token if one is
            // set, so a logged-in session keeps its token on the new address.
            HttpClientWithoutToken(true);
            HttpClientWithToken(true);
        }

        /// <summary>
        /// Returns the cached client unless needNew is true. A rebuild reads ServerUrl and
        /// SiteConst.SerivceTimeout (in seconds) again at that moment.
        /// </summary>
        private HttpClient HttpClientWithToken(bool needNew = false)
        {
            if (_httpClientWithToken != null && !needNew) return _httpClientWithToken;

            _httpClientWithToken = new HttpClient
            {
                BaseAddress = new Uri(UserConfigInfos.Instance().ServerUrl),
                MaxResponseContentBufferSize = BufferSize * BufferSize,
                Timeout = TimeSpan.FromSeconds(SiteConst.SerivceTimeout),
            };

            _httpClientWithToken.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The header is only copied when needNew is true. A client first created through a
            // plain call has no Token header until a silent login or CreateHttpClientToken
            // supplies one.
            if (needNew && !string.IsNullOrWhiteSpace(UserConfigInfos.Instance().Token))
            {
                _httpClientWithToken.DefaultRequestHeaders.Add("Token", UserConfigInfos.Instance().Token);
            }

            return _httpClientWithToken;
        }

        /// <summary>
        /// Same lazy rule as the token client, but it never carries a Token header; login requests
        /// go through it.
        /// </summary>
        private HttpClient HttpClientWithoutToken(bool needNew = false)
        {
            if (_httpClientWithoutToken != null && !needNew) return _httpClientWithoutToken;

            _httpClientWithoutToken = new HttpClient
            {
                BaseAddress = new Uri(UserConfigInfos.Instance().ServerUrl),
                MaxResponseContentBufferSize = BufferSize * BufferSize,
                Timeout = TimeSpan.FromSeconds(SiteConst.SerivceTimeout)
            };
            _httpClientWithoutToken.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return _httpClientWithoutToken;
        }

        /// <summary>
        /// Rebuilds the token client so it picks up the token currently held in UserConfigInfos.
        /// </summary>
        public void CreateHttpClientToken()
        {
            HttpClientWithToken(true);
        }

        /// <summary>
        /// Rebuilds both upload clients from UploadAddress and the stored token; that address must
        /// be set before this is called.
        /// </summary>
        public void CreateUploadHttpClient()
        {
            UploadHttpClient(true);
            UploadPictureHttpClient(true);
        }

        /// <summary>
        /// Any request type other than Get is sent as a POST, and WithoutToken selects the client.
        /// For example, Type Get with WithoutToken false goes to DoGet.
        /// </summary>
        public async Task<string> CallService(CommandRequest request)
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

        /// <summary>
        /// Returns the response body as text for every status, including errors. Only 401 and 504
        /// get extra handling, and each repeats the request at most once.
        /// </summary>
        public async Task<string> DoGet(string uri)
        {
            var client = HttpClientWithToken();
            HttpResponseMessage response = await client.GetAsync(uri);
            var status = response.StatusCode;
            // A 401 triggers a silent login. If the login fails, the body of the original 401
            // response is returned; if the retry also answers 401, its body is returned unchanged.
            if (status == HttpStatusCode.Unauthorized)
            {
                var bret = await QuietLogin();
                if (bret)
                    response = await client.GetAsync(uri);
            }
            else if (status == HttpStatusCode.GatewayTimeout)
            {
                bool boxret = false;
                // Invoke runs the dialog synchronously on the UI thread, because this method may
                // resume on a pool thread. boxret is only read after the dialog closes.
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
                    // Declining the login returns the DisconnectedFlag text in place of a body;
                    // callers compare against that constant.
                    return SiteConst.DisconnectedFlag;
                }
            }

            // Reached with the first response, or with the retried one if a login succeeded.
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// No retry or login handling; whatever the server answers is returned as text.
        /// </summary>
        public async Task<string> DoGetWithoutToken(string uri)
        {
            HttpClient client = HttpClientWithoutToken();
            HttpResponseMessage response = await client.GetAsync(uri);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Same flow as DoGet. On a retry, param is serialized to JSON again by PostAsJsonAsync, so
        /// it must still hold the same values.
        /// </summary>
        public async Task<string> DoPost(string uri, object param)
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

        /// <summary>
        /// Used by callers that must work before a token exists; there is no status handling.
        /// </summary>
        public async Task<string> DoPostWithoutToken(string uri, object param)
        {
            HttpClient client = HttpClientWithoutToken();
            HttpResponseMessage response = await client.PostAsJsonAsync(uri, param);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// The agency path treats a non-null Result as success, while the account path relies on
        /// the Success flag. A null result counts as failure in both.
        /// </summary>
        private async Task<bool> QuietLogin()
        {
            ClientResult<AccountModel> clientResult;
            // The stored IsAgencyLogin flag decides which saved credentials are replayed.
            if (UserConfigInfos.Instance().IsAgencyLogin)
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

        /// <summary>
        /// Replays the saved account and password through the token-free client and never shows UI.
        /// Any exception, including a body that is not valid JSON, becomes a failed result instead
        /// of escaping.
        /// </summary>
        private async Task<ClientResult<AccountModel>> LoginInQuiet()
        {
            try
            {
                // The account is URL-encoded, the password goes through FunConst's converter, and
                // softtype 5 and the device id are fixed parts of the query.
                var requestUri = "api/Account/LoginBySoft2?" + "account=" + DradarelStringConverter.GetUrlUtf8String(UserConfigInfos.Instance().AuthenAccount) +
                    "&password=" + FunConst.GetPasswordConverterString(UserConfigInfos.Instance().Password) +
                    "&softtype=5&devicetoken=" + DeviceManager.UniqueId();
                var retstr = await DoGetWithoutToken(requestUri);
                ClientResult<AccountModel> clientResult = JsonConvert.DeserializeObject<ClientResult<AccountModel>>(retstr);
                // The token is installed only on success; a failed login leaves the old headers
                // and stored token untouched.
                if (clientResult != null && clientResult.Success)
                {
                    // Remove comes before Add because Add would append a second Token value
                    // instead of replacing the first; the same pair runs on each of the three
                    // token clients.
                    HttpClientWithToken().DefaultRequestHeaders.Remove("Token");
                    HttpClientWithToken().DefaultRequestHeaders.Add("Token", clientResult.Result.Token);

                    UploadHttpClient().DefaultRequestHeaders.Remove("Token");
                    UploadHttpClient().DefaultRequestHeaders.Add("Token", clientResult.Result.Token);

                    UploadPictureHttpClient().DefaultRequestHeaders.Remove("Token");
                    UploadPictureHttpClient().DefaultRequestHeaders.Add("Token", clientResult.Result.Token);
                    // Storing the token lets any client rebuilt later with needNew pick it up.
                    UserConfigInfos.Instance().Token = clientResult.Result.Token;
                }

                return clientResult;
            }
            catch (Exception ex)
            {
                // The exception is logged and its message is placed in Message, so callers can
                // show it.
                LogHelper.WriteException(ex);
                var errmsg = ExceptionHelper.GetErrorMessage(ex);

                ClientResult<AccountModel> clientResult = new ClientResult<AccountModel>
                {
                    Success = false,
                    Message = errmsg,
                    Result = null,
                };

                return clientResult;
            }
        }

        /// <summary>
        /// Same as LoginInQuiet, but it sends the saved agency code, account and password to
        /// LoginByThird.
        /// </summary>
        private async Task<ClientResult<AccountModel>> LoginByThirdInQuiet()
        {
            try
            {
                var requestUri = string.Format("api/Account/LoginByThird?thirdcode={0}&account={1}&password={2}&softtype=5&devicetoken={3}",
                    DradarelStringConverter.GetUrlUtf8String(UserConfigInfos.Instance().AgencyCode),
                    DradarelStringConverter.GetUrlUtf8String(UserConfigInfos.Instance().AgencyAccount),
                    FunConst.GetPasswordConverterString(UserConfigInfos.Instance().AgencyPassword),
                     DeviceManager.UniqueId());
                var retstr = await DoGetWithoutToken(requestUri);
                ClientResult<AccountModel> clientResult = JsonConvert.DeserializeObject<ClientResult<AccountModel>>(retstr);
                // An empty or null body deserializes to null and is passed through; QuietLogin
                // reads that as a failed login.
                if (clientResult == null)
                    return null;

                // Both Success and a non-null Result are required here, so the token read below
                // cannot come from a missing Result.
                if (clientResult.Success && clientResult.Result != null)
                {
                    HttpClientWithToken().DefaultRequestHeaders.Remove("Token");
                    HttpClientWithToken().DefaultRequestHeaders.Add("Token", clientResult.Result.Token);

                    UploadHttpClient().DefaultRequestHeaders.Remove("Token");
                    UploadHttpClient().DefaultRequestHeaders.Add("Token", clientResult.Result.Token);

                    UploadPictureHttpClient().DefaultRequestHeaders.Remove("Token");
                    UploadPictureHttpClient().DefaultRequestHeaders.Add("Token", clientResult.Result.Token);
                    UserConfigInfos.Instance().Token = clientResult.Result.Token;
                }

                return clientResult;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                var errmsg = ExceptionHelper.GetErrorMessage(ex);

                ClientResult<AccountModel> clientResult = new ClientResult<AccountModel>
                {
                    Success = false,
                    Message = errmsg,
                    Result = null
                };

                return clientResult;
            }
        }

        /// <summary>
        /// Targets UploadAddress with SiteConst.UploadFileTimeout. Token handling follows the token
        /// client: the stored token is only copied on a needNew rebuild.
        /// </summary>
        private HttpClient UploadHttpClient(bool needNew = false)
        {
            if (_uploadHttpClient != null && !needNew) return _uploadHttpClient;

            _uploadHttpClient = new HttpClient
            {
                BaseAddress = new Uri(UserConfigInfos.Instance().UploadAddress),
                MaxResponseContentBufferSize = BufferSize * BufferSize,
                Timeout = TimeSpan.FromSeconds(SiteConst.UploadFileTimeout)
            };
            _uploadHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (needNew && !string.IsNullOrWhiteSpace(UserConfigInfos.Instance().Token))
            {
                _uploadHttpClient.DefaultRequestHeaders.Add("Token", UserConfigInfos.Instance().Token);
            }

            return _uploadHttpClient;
        }

        /// <summary>
        /// Same as UploadHttpClient but uses SiteConst.UploadPictureTimeout, so picture uploads get
        /// a separate time limit from file uploads.
        /// </summary>
        private HttpClient UploadPictureHttpClient(bool needNew = false)
        {
            if (_uploadPictureHttpClient != null && !needNew) return _uploadPictureHttpClient;

            _uploadPictureHttpClient = new HttpClient
            {
                BaseAddress = new Uri(UserConfigInfos.Instance().UploadAddress),
                MaxResponseContentBufferSize = BufferSize * BufferSize,
                Timeout = TimeSpan.FromSeconds(SiteConst.UploadPictureTimeout)
            };
            _uploadPictureHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (needNew && !string.IsNullOrWhiteSpace(UserConfigInfos.Instance().Token))
            {
                _uploadPictureHttpClient.DefaultRequestHeaders.Add("Token", UserConfigInfos.Instance().Token);
            }

            return _uploadPictureHttpClient;
        }

        /// <summary>
        /// Each wrapper only picks the server path; the status handling and retry all live in
        /// UploadFile. The result is the raw response text or DisconnectedFlag.
        /// </summary>
        public async Task<string> UploadCourse(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadFile");
            return reuri;
        }

        public async Task<string> UploadCourseExtInfo(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadCourseExtendInformation");
            return reuri;
        }

        public async Task<string> UploadQuestion(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadCloudQuestion");
            return reuri;
        }

        public async Task<string> UploadImage(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadQuestionImage/");
            return reuri;
        }

        public async Task<string> UploadAnswerImage(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadAnswer/");
            return reuri;
        }

        public async Task<string> UploadAnswerFile(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadSubjectiveQuestion/");
            return reuri;
        }

        public async Task<string> UploadNotationFile(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadNotation/");
            return reuri;
        }

        public async Task<string> UploadPlanFile(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadLearnPlan/");
            return reuri;
        }

        public async Task<string> UploadDesignFile(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadTeachDesign/");
            return reuri;
        }

        public async Task<string> UploadActivityFile(string path)
        {
            var reuri = await UploadFile(path, "api/FileUpload/UploadClassActivity/");
            return reuri;
        }

        /// <summary>
        /// Stream wrappers use the picture client, so they follow its timeout.
        /// </summary>
        public async Task<string> UploadAuthenFileStream(Stream stream, string fileName)
        {
            var reuri = await UploadStream(stream, fileName, "api/FileUpload/UploadAuthentication/");
            return reuri;
        }

        public async Task<string> UploadClassImageFile(Stream stream, string fileName)
        {
            var reuri = await UploadStream(stream, fileName, "api/FileUpload/UploadClassImage/");
            return reuri;
        }

        /// <summary>
        /// Sends a picture held in memory through the picture client. The caller owns the stream; it
        /// is rewound for the retry after a silent login and is not disposed here.
        /// </summary>
        private async Task<string> UploadStream(Stream stream, string fileName, string relativeUri)
        {
            HttpClient client = UploadPictureHttpClient();
            // The relative path is resolved against the picture client's base address, so uploads
            // never go to ServerUrl.
            Uri requestUri = new Uri(client.BaseAddress, relativeUri);
            // The start position is saved so that a retry sends the same bytes again. A stream
            // that cannot seek would fail at the reset.
            long position = stream.Position;
            HttpResponseMessage response = await client.PostAsync(requestUri, StreamFormContent(stream, fileName));

            var status = response.StatusCode;
            if (status == HttpStatusCode.Unauthorized)
            {
                var bret = await QuietLogin();
                if (bret)
                {
                    // A fresh form is built for each attempt instead of posting the first content
                    // object again.
                    stream.Position = position;
                    response = await client.PostAsync(requestUri, StreamFormContent(stream, fileName));
                }
            }
            else if (status == HttpStatusCode.GatewayTimeout)
            {
                // As in UploadFile: declining the login returns DisconnectedFlag instead of a body.
                MessageBoxResult boxret = MessageBoxResult.No;
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    boxret = MessageBox.Show(Application.Current.MainWindow, SiteConst.DisconnectedFlag + "\r\n是否重新登录。",
                        "下线通知", MessageBoxButton.YesNo, MessageBoxImage.None);
                }));
                // The flag is returned before any login when the user picks anything other than
                // Yes.
                if (MessageBoxResult.Yes != boxret)
                {
                    return SiteConst.DisconnectedFlag;
                }
                if (await QuietLogin())
                {
                    stream.Position = position;
                    response = await client.PostAsync(requestUri, StreamFormContent(stream, fileName));
                }
            }

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Every upload form has the same two parts: a fixed "submitter" text part and the data
        /// under the part name "filename".
        /// </summary>
        private MultipartFormDataContent StreamFormContent(Stream stream, string fileName)
        {
            return new MultipartFormDataContent
            {
                { new StringContent("Me"), "submitter" },
                { new StreamContent(stream, BufferSize), "filename", fileName },
            };
        }

        /// <summary>
        /// Opens the file, posts it as a multipart form through the upload client, and handles 401
        /// and 504 the same way the GET and POST calls do. The file is reopened for each retry
        /// instead of rewinding.
        /// </summary>
        private async Task<string> UploadFile(string path, string relativeUri)
        {
            HttpClient client = UploadHttpClient();

            // FileShare.Read lets other readers open the file during the upload, and useAsync
            // gives overlapped reads for the awaited post.
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.Read, BufferSize,
                useAsync: true);
            StreamContent streamContent = new StreamContent(fs, BufferSize);
            // The full path, not just the file name, is sent as the part's file name.
            MultipartFormDataContent formContent = new MultipartFormDataContent
            {
                { new StringContent("Me"), "submitter" },
                { streamContent, "filename", path },
            };

            Uri requestUri = new Uri(client.BaseAddress, relativeUri);
            HttpResponseMessage response = await client.PostAsync(requestUri, formContent);
            // A null response closes the file and yields null, which is a result distinct from a
            // response body or DisconnectedFlag.
            if (response == null)
            {
                fs.Dispose();
                return null;
            }

            var status = response.StatusCode;
            if (status == HttpStatusCode.Unauthorized)
            {
                // The file is closed before the login so it is not held open while the login runs;
                // it is only reopened if a retry follows.
                fs.Dispose();
                var bret = await QuietLogin();
                if (bret)
                {
                    // The post is rebuilt from the path, which opens a new stream positioned at
                    // byte zero.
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
                MessageBoxResult boxret = MessageBoxResult.No;
                // The file is closed before the dialog, so it is not locked while the user
                // decides, and the early return below does not leave it open.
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

            // This also runs after paths that already closed fs; Dispose on a closed FileStream
            // has no further effect.
            fs.Dispose();
            // The response body is independent of the upload stream, so reading it after closing
            // the file is fine.
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Calling each accessor without needNew first creates any client that is missing, which
        /// needs ServerUrl and UploadAddress, before cancelling.
        /// </summary>
        public void CancelRequests()
        {
            HttpClientWithoutToken().CancelPendingRequests();
            HttpClientWithToken().CancelPendingRequests();
            UploadHttpClient().CancelPendingRequests();
            UploadPictureHttpClient().CancelPendingRequests();

            // All four clients are replaced. The token clients get the stored token again, so the
            // session survives the cancel.
            HttpClientWithoutToken(true);
            HttpClientWithToken(true);
            UploadHttpClient(true);
            UploadPictureHttpClient(true);
        }

        /// <summary>
        /// Cancels only the uploads in flight; the other clients keep their requests.
        /// </summary>
        public void CancelUploadRequests()
        {
            // The accessors create a missing upload client before cancelling, so UploadAddress
            // must be set here.
            UploadHttpClient().CancelPendingRequests();
            UploadPictureHttpClient().CancelPendingRequests();
        }

        public void CloseTokenHttpClient()
        {
            // Only the clients already made are cancelled: the upload clients need the upload
            // address, which is not known before login.
            _httpClientWithToken?.CancelPendingRequests();
            _uploadHttpClient?.CancelPendingRequests();
            _uploadPictureHttpClient?.CancelPendingRequests();

            // Clearing the fields makes the next call create these clients lazily, without a Token
            // header. The token-free client is kept.
            _httpClientWithToken = null;
            _uploadHttpClient = null;
            _uploadPictureHttpClient = null;
        }

        public void Dispose()
        {
            // Pending calls are cancelled before disposal, so awaiting callers end as cancelled
            // rather than on a disposed client. Clients never made (before login) are skipped.
            _httpClientWithoutToken?.CancelPendingRequests();
            _httpClientWithToken?.CancelPendingRequests();
            _uploadHttpClient?.CancelPendingRequests();
            _uploadPictureHttpClient?.CancelPendingRequests();

            // The fields keep the disposed clients and the accessors return a non-null field
            // unchanged, so any request made through them after this fails.
            _httpClientWithoutToken?.Dispose();
            _httpClientWithToken?.Dispose();
            _uploadHttpClient?.Dispose();
            _uploadPictureHttpClient?.Dispose();
        }
    }
}
