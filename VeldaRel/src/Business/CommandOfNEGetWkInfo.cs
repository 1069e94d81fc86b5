/*
 * Sends a GET to api/NetEase/NEGetWkInfo for a group id and an account id and reads the reply as
 * an NEWkInfoViewModel.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    /// <summary>如果是个人显示在哪个班级中获取他的账号
    /// 如果是班级聊天显示班级下是谁的账号
    /// </summary>
    public class CommandOfNEGetWkInfo : Command
    {
        public CommandOfNEGetWkInfo()
        {
            Uid = 103;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be an NEGetWkInfoParams instance; a null value throws when GroupId is
            // read.
            var param = (NEGetWkInfoParams)UriParam;
            // GroupId fills {0} and AccId fills {1}, each formatted with its default ToString and
            // not escaped.
            string uri = string.Format("api/NetEase/NEGetWkInfo?groupId={0}&accId={1}", param.GroupId, param.AccId);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // Deserialization errors propagate out of this method because nothing here catches
            // them.
            var model = JsonConvert.DeserializeObject<ClientResult<NEWkInfoViewModel>>(json);
            HandleRequestResult(model);
        }
    }
}
