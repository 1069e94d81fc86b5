/*
 * Sends a GET to api/NetEase/NEClassIsHavePermiss for a class and account pair and reads the reply
 * as an NEAccountClassModel.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using Newtonsoft.Json;

namespace VeldaRel.Business
{

    /// <summary>判断班级是否存在云信班级群
    /// </summary>
    public class CommandOfNEClassIsHavePermiss : Command
    {
        public CommandOfNEClassIsHavePermiss()
        {
            Uid = 103;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be an NEClassPermissParams instance, the same parameter type used by
            // NECreateTeam and NEUpdateGroupMembers.
            var param = (NEClassPermissParams)UriParam;
            // ClassId fills {0} and AccountId fills {1}; for example, 3 and 7 give
            // "...?classId=3&accountId=7".
            string uri = string.Format("api/NetEase/NEClassIsHavePermiss?classId={0}&accountId={1}", param.ClassId, param.AccountId);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // Deserialization errors propagate to the caller because nothing here catches them.
            var model = JsonConvert.DeserializeObject<ClientResult<NEAccountClassModel>>(json);
            HandleRequestResult(model);
        }
    }
}
