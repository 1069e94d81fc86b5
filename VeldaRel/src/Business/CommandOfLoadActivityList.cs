/*
 * Loads one page of activities with a POST to api/Activity/LoadActivityList and reads the reply as
 * a ClientResult of a PagedList of ActivityListItemModel. After the usual result handling, it sets
 * LoadResult by comparing the page's item count with its page size.
 */
using VeldaRel.Bridger;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Config;
using VeldaRel.Util.Logs;
using VeldaRel.Util.Paged;
using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace VeldaRel.Business
{
    /// <summary>
    /// 课程随堂检测
    /// </summary>
    public class CommandOfLoadActivityList : Command
    {
        public CommandOfLoadActivityList()
        {
            this.Uid = 90;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Activity/LoadActivityList";
        }     

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<PagedList<ActivityListItemModel>>>(json);
            HandleRequestResult(result);         

            // LoadResult changes only for a successful reply with a non-null page; failures or a
            // null Result leave its value untouched here.
            if (result != null && result.Success && result.Result != null)
            {
                // A page numbered 1 or more with fewer items than PageSize gives FullLoaded. With
                // PageSize 20, 7 items give FullLoaded and 20 give Success, and a PageIndex of 0
                // always gives Success.
                this.LoadResult = result.Result.PageIndex >= 1 && result.Result.Items.Count < result.Result.PageSize
                                    ? Common.LoadResult.FullLoaded
                                    : Common.LoadResult.Success;
            }   
        }                     
    }
}
