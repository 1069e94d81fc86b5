/*
 * Runs one HTTP request for a command and turns the JSON reply into LoadResult, ErrorMessage and
 * Model. Handle blocks on WebServer.CallService and checks the reply for the server's disconnect
 * flag. It then passes the body to HandleResponseContent, which first screens the common
 * Success/Result envelope, then deserializes into TResult and copies that object's own verdict
 * onto the command. Transport exceptions and empty or unparsable JSON all end with LoadResult set
 * to Failed.
 */
using System;
using Newtonsoft.Json;
using VeldaRel.Log;
using VeldaRel.Business.Model;
using VeldaRel.Business.Enum;

namespace VeldaRel.Business.Cmd
{
    public class Command<TResult> : Command where TResult : ClientResult
    {

        public override void Handle()
        {
            // Logging uses only the path, so query values such as encoded account and converted
            // password parameters stay out of the begin and end log lines.
            var uri = UriWithoutQuery(Uri());
         
            LogHelper.Write(String.Format("{0} begin", uri));

            try
            {

                // .Result blocks the calling thread until the call completes. A failure surfaces
                // as an AggregateException, which HandleException unwraps to its innermost type.
                var result = Http.WebServer.Instance().CallService(this).Result;

                // Commands sent without a token skip this check. Only token-bearing requests can
                // set Disconnected, which later makes OnNotify return the user to the login page.
                if (!WithoutToken
                    && result == Common.Const.SiteConst.DisconnectedFlag) // Web API的特殊反应
                {
                    Disconnected = true;
                    LoadResult = LoadResult.Failed;
                    return;
                }

                HandleResponseContent(result);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                LogHelper.WriteException(ex, String.Format("{0}:", uri));
            }
            finally
            {
                LogHelper.Write(String.Format("{0} end", uri));
            }

        }

        /// <summary>
        /// Example: "api/Account/Logout?token=abc" becomes "api/Account/Logout". A URI without '?'
        /// is returned whole, and null stays null.
        /// </summary>
        private static String UriWithoutQuery(String uri)
        {
            if (uri == null)
            {
                return null;
            }
            var index = uri.IndexOf('?');
            return index < 0 ? uri : uri.Substring(0, index);
        }

        private void HandleRequestResult(ClientResult result)
        {
            if (result == null)
            {
                LoadResult = LoadResult.Failed;
                ErrorMessage = "ClientResult == null";
                return;
            }

            var requestResult = result.HandleRequestResult();

            LoadResult = requestResult.LoadResult;
            ErrorMessage = requestResult.ErrorMessage;

            this.Model = requestResult.Result;
        }

        /// <summary>
        /// 该方法会更改本Command的LoadResult,ErrorMessage,Model三个成员
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(String json)
        {

            Type type = this.GetType();
            try
            {

                if (String.IsNullOrEmpty(json))
                {
                    LoadResult = Enum.LoadResult.Failed;
                    ErrorMessage = String.Format("方法{0}返回的json为空", type.Name);
                    return;
                }
                // The first pass reads only the common envelope. A failure reply whose Result
                // would not fit TResult therefore yields the server's Message rather than a parse
                // error.
                var resultFlag = JsonConvert.DeserializeObject<ClientResult<Object>>(json);
                if (!resultFlag.Success && resultFlag.Result == null)
                {
                    ErrorMessage = resultFlag.Message;
                    LoadResult = Enum.LoadResult.Failed;
                    return;
                }

                var result = JsonConvert.DeserializeObject<TResult>(json);
                if (result != null)
                {
                    HandleRequestResult(result);
                }
                else
                {
                    LoadResult = LoadResult.Failed;
                    ErrorMessage = String.Format("方法{0}解析返回的json失败为null", type.Name);
                }
            }
            catch (Exception ex)
            {
              
                LogHelper.WriteException(ex);
                LogHelper.Write(String.Format("方法{0}解析返回的json:{1}失败", type.Name,json));
                LoadResult = Enum.LoadResult.Failed;
                ErrorMessage = String.Format("方法{0}解析返回的json失败", type.Name);
            }
        }
    }
}
