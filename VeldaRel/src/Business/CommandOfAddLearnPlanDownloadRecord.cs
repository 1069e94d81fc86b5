/*
 * Posts to api/Teacher/AddLearnPlanDownRecord with the inherited PostParam body and reads the
 * reply as a ClientResult carrying an int.
 */
using System;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;


namespace VeldaRel.Business
{
    /// <summary>
    /// 添加学校备教设计方案下载记录
    /// </summary>
    public class CommandOfAddLearnPlanDownloadRecord : Command
    {
        public CommandOfAddLearnPlanDownloadRecord()
        {
            this.Uid = 93;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/AddLearnPlanDownRecord";
        }

        protected override void HandleResponseContent(string json)
        {
            // The payload type is int, so a reply whose result value cannot be read as a number
            // makes deserialization throw before HandleRequestResult runs.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.ClientResult<int>>(json);

            HandleRequestResult(result);
        }
    }
}
