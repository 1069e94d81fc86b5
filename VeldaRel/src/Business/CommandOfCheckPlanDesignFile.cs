/*
 * Checks a plan design file with a GET to api/Teacher/IsLearnUpload, identifying it by the Md5 and
 * Type from UriParam. The reply is read as a ClientResult of CheckPlanDesignModel.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;

namespace VeldaRel.Business
{
    /// <summary>
    /// 判断授课方案是否存在
    /// </summary>
    public class CommandOfCheckPlanDesignFile : Command
    {
        public CommandOfCheckPlanDesignFile()
        {
            this.Uid = 87;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a PlanDesignParams; another type makes param null and the
            // concatenation throws NullReferenceException. The Md5 value is sent under the guid
            // key and Type under the type key.
            var param = this.UriParam as PlanDesignParams;
            return "api/Teacher/IsLearnUpload?guid=" + param.Md5 + "&type=" + param.Type;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.CheckPlanDesignModel>>(json);

            HandleRequestResult(result);
        }
    }
}
