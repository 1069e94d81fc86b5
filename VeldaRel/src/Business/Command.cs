/*
 * Base class for one server request and its outcome. Handle waits on WebServer.CallService,
 * catches the disconnected reply for commands that send a token, and otherwise passes the reply
 * text to HandleResponseContent. Subclasses override that method to parse the JSON and feed one of
 * the HandleRequestResult overloads, which set LoadResult, Model and ErrorMessage. Notify then
 * moves the command to the UI thread, where OnNotify either runs the logout sequence or raises
 * NotifyResult. Handle must run before Notify, since Notify reports whatever state Handle left.
 */
using System;
using System.Net.Http;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using Newtonsoft.Json;
using System.Windows;
using VeldaRel.Business;
using VeldaRel.Pages.MsgCenter;
using VeldaRel.Pages.Login;
using VeldaRel.Log;

namespace VeldaRel.Business
{
    /// <summary>
    /// 命令
    /// </summary>
    public class Command:CommandRequest
    {
        public HandleType HandleType;
        protected string ErrorMessage;

        #region const

        public int Uid { get; set; }

        public object TypeParam { get; set; }

        public object Model { get; set; }

        /// <summary>
        /// 命令结果
        /// </summary>
        public LoadResult LoadResult { get; set; }

        #endregion

        #region 构造函数

        /// <summary>
        /// 得到错误信息字符串
        /// </summary>
        /// <returns></returns>
        public string GetErrorMessage()
        {
            // Falls back to GetDefaultErrorMessage when the stored message is null, empty or
            // whitespace, so callers always receive some text.
            return string.IsNullOrWhiteSpace(this.ErrorMessage) ? this.GetDefaultErrorMessage() : this.ErrorMessage;
        }

        public bool Disconnected { get; set; }

        /// <summary>
        /// Every failure path here ends with LoadResult set to Failed: a disconnect reply sets
        /// Disconnected, and exceptions go through HandleException.
        /// </summary>
        public virtual void Handle()
        {
            try
            {
                // Blocking on Result makes Handle synchronous. A faulted task surfaces as an
                // AggregateException, which is why GetExceptionTypeName digs down to the innermost
                // exception.
                string result = WebServer.CallService(this).Result;
                // The disconnect flag is honoured only for commands that send a token; for
                // WithoutToken commands the same text goes to HandleResponseContent like any other
                // reply.
                if (!this.WithoutToken && result == SiteConst.DisconnectedFlag)
                {
                    Disconnected = true;
                    LoadResult = LoadResult.Failed;
                    return;
                }
                // The base HandleResponseContent does nothing, so a subclass that does not
                // override it leaves LoadResult untouched by this call.
                HandleResponseContent(result);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        protected virtual void HandleResponseContent(string json)
        {

        }

        /// <summary>
        /// 处理请求结果
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="result"></param>
        protected void HandleRequestResult<T>(ClientResult<T> result)
        {
            // A null reply sets only LoadResult and leaves ErrorMessage alone, so GetErrorMessage
            // may fall back to the default text.
            if (result != null)
            {
                // Model is copied before Success is checked, so after a failed reply Model still
                // holds whatever Result the server sent.
                this.Model = result.Result;
                if (result.Success)
                {
                    // A successful reply with a null Result counts as Failed. For a value type T
                    // such as int, Result can never be null, so success always yields AllLoaded.
                    if (result.Result == null)
                    {
                        this.LoadResult = LoadResult.Failed;
                        string a = string.Format("加载数据失败,{0}为空。", result.Result);
                        this.ErrorMessage = a;
                    }
                    else
                    {
                        this.LoadResult = LoadResult.AllLoaded;
                        this.ErrorMessage = result.Message;
                    }
                }
                else
                {
                    this.LoadResult = LoadResult.Failed;
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                this.LoadResult = LoadResult.Failed;
            }
        }

        /// <summary>
        ///  处理请求结果
        /// </summary>
        /// <param name="result"></param>
        protected void HandleRequestResult(ClientResult result)
        {
            // The non-generic reply carries no payload, so success maps to Successed rather than
            // AllLoaded and Model is left as it was.
            if (result != null)
            {
                if (result.Success)
                {
                    this.LoadResult = LoadResult.Successed;
                    this.ErrorMessage = result.Message;
                }
                else
                {
                    this.LoadResult = LoadResult.Failed;
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                this.LoadResult = LoadResult.Failed;
            }
        }
        /// <summary>
        /// 通知栏发送，这个是给调用方，处理成功、失败的回调用。
        /// </summary>
        public void Notify()
        {
            //如果是主线程则直接通知
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // This is the case when AsyncCommandManager posts Notify through the dispatcher,
                // so OnNotify runs at once.
                this.OnNotify(this);
            }
            else  //否则会会到主线程
            {
                // From any other thread the call is queued on the dispatcher, and Notify returns
                // before OnNotify runs.
                Application.Current.Dispatcher.BeginInvoke(
                    new NotifyEventHandle(OnNotify), this);
            }
        }

        /// <summary>
        /// Raised on the UI thread for each completed command that is not marked Disconnected;
        /// subscribers read LoadResult, Model and GetErrorMessage from the command passed in.
        /// </summary>
        public event NotifyEventHandle NotifyResult;

        public delegate void NotifyEventHandle(Command cmd);

        /// <summary>
        /// 提示命令结果钩子
        /// </summary>
        /// <param name="cmd"></param>
        protected virtual void OnNotify(Command cmd)
        {
            // On disconnect no NotifyResult subscriber is called; instead the session is torn down
            // and the login page is shown.
            if (this.Disconnected)
            {
                Toaster.Toast("重新登录失败，请手动登录。");

                FunConst.CloseOtherWindow();

                // Order here: other windows close first, then both shared command managers are
                // cleared, then the session and token client are shut down, and last the view
                // container is emptied and given a LoginPage.
                BusinessCommandManager.Instcane().Clear();
                BackgroudCommandManger.Instance().Clear();
                WDTalkingManagerBridger.Instance().Logout();

                App.ReleaseInClassStudent();
                App.UserConfigInfos().Disconnect();
                WebServer.CloseTokenHttpClient();

                App.ViewContainer().Clear();
                App.ViewContainer().Replace(new LoginPage());
            }
            else
            {
                if (this.NotifyResult != null)
                {
                    this.NotifyResult(cmd);
                }
            }
        }

        /// <summary>
        /// 处理异常
        /// </summary>
        /// <param name="ex"></param>
        protected void HandleException(Exception ex)
        {
            // Any exception counts as a failed load, whatever its type.
            this.LoadResult = LoadResult.Failed;

            string a = this.GetExceptionTypeName(ex);

            // Matching uses the simple type name of the innermost exception, so a wrapped network
            // failure still gets the network message. For example, AggregateException →
            // HttpRequestException → WebException yields "WebException".
            if (a == "TaskCanceledException" || a == "HttpRequestException" || a == "SocketException" || a == "WebException")
            {
                this.ErrorMessage = "您的网络状况不佳，请检查设置.";
            }
            else
            {
                string exMessage = ExceptionHandler.GetErrorMessage(ex);
                this.ErrorMessage = exMessage;
            }

            LogHelper.WriteException(ex);
        }

        private string GetExceptionTypeName(Exception ex)
        {
            // Recursion stops at the exception that has no InnerException. The ErrorMessage
            // assigned there is overwritten by HandleException in both of its branches.
            if (ex.InnerException == null)
            {
                this.ErrorMessage = ex.Message; // 获得最后一个内部异常的描述
                return ex.GetType().Name;
            }
            else
            {
                var type = this.GetExceptionTypeName(ex.InnerException);
                return type;
            }
        }

        /// <summary>
        /// 得到默认出错信息
        /// </summary>
        /// <returns></returns>
        protected virtual string GetDefaultErrorMessage()
        {
            // Subclasses can override this to give a command-specific fallback text.
            return "未知错误";
        }
        #endregion
    }
}
