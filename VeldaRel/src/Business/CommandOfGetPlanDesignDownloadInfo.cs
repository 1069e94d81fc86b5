/*
 * Fetches plan design download information with a GET to api/Teacher/GetSchoolLearnPlanDownload,
 * using the id and type from UriParam. The reply is read as a ClientResult of
 * PlanDesignDownloadInfoModel.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;


namespace VeldaRel.Business
{
    /// <summary>
    /// 获取学校备教设计方案下载信息。
    /// </summary>
    public class CommandOfGetPlanDesignDownloadInfo : Command
    {
        public CommandOfGetPlanDesignDownloadInfo()
        {
            this.Uid = 93;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a PlanDesignDownloadInfoParams; another type leaves param null and
            // throws NullReferenceException. LearnPlanId goes to the learnplanId key and Type to
            // the type key.
            var param = this.UriParam as PlanDesignDownloadInfoParams;
            return "api/Teacher/GetSchoolLearnPlanDownload?learnplanId=" + param.LearnPlanId + "&type=" + param.Type;
        }


        protected override void HandleResponseContent(string json)
        {
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<Model.PlanDesignDownloadInfoModel>>(json);

            HandleRequestResult(result);
        }
    }
}
