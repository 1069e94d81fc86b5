/*
 * Sends a GET to api/Activity/UpdateActivityIsFreeze for the activity id in UriParam, always with
 * type=1. The reply is read as a plain ClientResult and passed to HandleRequestResult.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;

namespace VeldaRel.Business
{
    /// <summary>
    /// 关闭活动（封存)
    /// </summary>
    public class CommandOfUpdateActivityIsFreeze : Command
    {
        public CommandOfUpdateActivityIsFreeze()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a boxed int; 42 gives
            // api/Activity/UpdateActivityIsFreeze?activityId=42&type=1. Null or another type makes
            // the unboxing cast throw.
            string uri = String.Format("api/Activity/UpdateActivityIsFreeze?activityId={0}&type=1", (int)this.UriParam);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult>(json);

            HandleRequestResult(result);
        }
    }
}
