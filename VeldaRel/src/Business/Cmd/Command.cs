/*
 * Base type for server request commands. It holds the outcome (LoadResult, ErrorMessage, Model,
 * Disconnected), sends itself to one of three command managers through Do, and reports back
 * through NotifyResult on the WPF UI thread. Subclasses supply Handle, which fills the outcome,
 * and HandleResponseContent, which parses the reply. When Disconnected is set, notification
 * becomes a full sign-out: both the business and background queues are cleared and the login page
 * is shown.
 */
using System;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls.Primitives;
using VeldaRel.Common.Helper;
using VeldaRel.Business.Enum;
using VeldaRel.Log;
using Newtonsoft.Json;
using VeldaRel.Common.Other;
using VeldaRel.Business.Model;
using VeldaRel.Views.Container;
using VeldaRel.Bridger.Activity;
using VeldaRel.Common.Config;
using VeldaRel.Business.Http;
using VeldaRel.Bridger.Common;


namespace VeldaRel.Business.Cmd
{
    public abstract class Command : CommandRequest
    {
        #region Propertys

        /// <summary>
        /// Command唯一Id,用于各种判断
        /// </summary>
        public int Uid
        {
            get;
            protected set;
        }

        /// <summary>
        /// 命令类型
        /// </summary>
        public Object TypeParam
        {
            get;
            set;
        }

        /// <summary>
        /// 处理类型
        /// NOTE: 暂时没有用
        /// </summary>
        public HandleType HandleType
        {
            get;
            set;
        }

        /// <summary>
        /// 命令处理后的结果
        /// </summary>
        public Object Model
        {
            // Filled from the parsed ClientResult's Result. Its runtime type follows the command,
            // e.g. SchoolImageListModel for CommandOfGetSchoolImageList.
            get;
            protected set;
        }


        /// <summary>
        /// Set to Failed on each error path in Handle and HandleResponseContent. Successed comes
        /// only from the parsed ClientResult.
        /// </summary>
        public LoadResult LoadResult
        {
            get;
            protected set;
        }

        protected string ErrorMessage
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// 获取Command出错后的异常消息
        /// 当ErrorMessage还是为空时，将返回默认异常消息
        /// </summary>
        /// <returns></returns>
        public String GetErrorMessage()
        {
            // A null, empty or whitespace-only message falls back to GetDefaultErrorMessage, which
            // subclasses may override.
            var errorMessage = String.IsNullOrWhiteSpace(ErrorMessage) ? GetDefaultErrorMessage() : ErrorMessage;

            return errorMessage;
        }
        #region Raise Event

        public Boolean Disconnected
        {
            get;
            protected set;
        }

        /// <summary>
        /// Command执行完毕时通知调用者，由于涉及到UI显示，该事件会在主线程上执行。
        /// </summary>
        public event NotifyEventHandle NotifyResult;
        public delegate void NotifyEventHandle(Command cmd);

        protected virtual void OnNotify(Command cmd)
        {
            // On disconnect the subscriber is never called. Instead the session is torn down step
            // by step, and the window content is replaced by a new LoginPage.
            if (Disconnected)
            {
                //网络连接断开，应回到登陆界面，并提示重新登录
                Toaster.Toast("重新登录失败，请手动登录。", null, false, 0d, 0d, PlacementMode.Center, 2000);
                FunConst.CloseOtherWindow();
                BusinessCommandManager.Instance().Clear();
                BackgroudCommandManager.Instance().Clear();
                Views.Common.MsgCenter.WDTalkingManagerBridger.Instance().Logout();
                DradarelInClassStudent.FinalRelease();
                UserConfigInfos.Instance().Disconnect();
                WebServer.Instance().CloseTokenHttpClient();
                ViewManager.Clean();
                ViewManager.Instance().Replace(new Views.Login.LoginPage());
            }
            else
            {
                if (this.NotifyResult != null)
                {
                    this.NotifyResult(cmd);
                }
            }
        }

        public void Notify()
        {
            //如果是在UIThread上，那么直接Invoke
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnNotify(this);
            }
            //否则用Invoke跳转到UIThread，让主线程来处理。
            else
            {
                // BeginInvoke queues OnNotify asynchronously, so when called from a worker thread
                // Notify returns before the handlers run.
                Application.Current.Dispatcher.BeginInvoke(new NotifyEventHandle(OnNotify), this);
            }
        }
        #endregion

        #region HandleException


        protected void HandleException(Exception ex)
        {
            LoadResult = LoadResult.Failed;

            var name = GetExceptionTypeName(ex);

            // Network-type failures get one fixed connectivity message. Any other exception takes
            // its text from ExceptionHelper.
            if (name == "TaskCanceledException" || name == "HttpRequestException" || name == "SocketException" || name == "WebException")
            {
                ErrorMessage = "您的网络状况不佳，请检查设置.";
            }
            else
            {
                var error = ExceptionHelper.GetErrorMessage(ex);

                ErrorMessage = error;
            }
        }


        /// <summary>
        /// Recurses down InnerException and returns the innermost exception's type name. Example:
        /// an AggregateException from Task.Result that wraps an HttpRequestException yields
        /// "HttpRequestException".
        /// </summary>
        string GetExceptionTypeName(Exception ex)
        {
            if (ex.InnerException == null)
            {
                ErrorMessage = ex.Message;
                return ex.GetType().Name;
            }
            else
            {
                var returnString = GetExceptionTypeName(ex.InnerException);
                return returnString;
            }
        }

        /// <summary>
        /// 获取Command默认Error消息：
        /// 当无法获取服务端消息，也不存在本地异常信息的时候
        /// 将查看该默认消息
        /// </summary>
        /// <returns></returns>
        protected virtual String GetDefaultErrorMessage()
        {
            return "未知错误";
        }

        #endregion

        #region Do

        /// <summary>
        /// 执行Command
        /// </summary>
        /// <param name="type">Command类型</param>
        /// <param name="notifyResult">处理该Command回调方法</param>
        public void Do(CommandManagerType type, NotifyEventHandle notifyResult)
        {
            // Adds the handler unless it is already the event's only subscriber, so reusing a
            // command with the same single callback does not stack duplicate calls.
            if (NotifyResult == null || NotifyResult != notifyResult)
            {
                NotifyResult += notifyResult;
            }
            // Async and Backgroud map to their own managers. Every other value goes to
            // BusinessCommandManager.
            switch (type)
            {
                case CommandManagerType.Async:
                    AsyncCommandManager.Instance().Exectue(this);
                    break;
                case CommandManagerType.Backgroud:
                    BackgroudCommandManager.Instance().Exectue(this);
                    break;
                default:
                    BusinessCommandManager.Instance().Exectue(this);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// 子类用于处理数据的方法
        /// 对于普通请求，将调用Handle方法来获取数据，处理Json消息并转化为实体模型
        /// </summary>
        public abstract void Handle();

        /// <summary>
        /// 该方法会更改本Command的LoadResult,ErrorMessage,Model三个成员
        /// 用于从Json消息中获取处理结果
        /// </summary> 
        /// <param name="json"></param>
        protected abstract void HandleResponseContent(String json);
    }
}
