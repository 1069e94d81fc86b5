/*
 * Sends a GET to api/NetEase/NEPersonIsHavePermiss for the own account, another account and a
 * class, and reads the reply as an NEAccountOwnOtherModel.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using Newtonsoft.Json;

namespace VeldaRel.Business
{

    /// <summary>判断个人是否有权限加入群聊
    /// </summary>
    public class CommandOfNEPersonIsHavePermiss : Command
    {
        public CommandOfNEPersonIsHavePermiss()
        {
            Uid = 103;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be an NEPersonPermissParams instance; null fails on the first property
            // read.
            var param = (NEPersonPermissParams)UriParam;
            // AccountId is sent as ownAccountid, OtherAccountId as otherAccountid, and ClassId as
            // classId; for example, 1, 2 and 3 give
            // "...?ownAccountid=1&otherAccountid=2&classId=3".
            string uri = string.Format("api/NetEase/NEPersonIsHavePermiss?ownAccountid={0}&otherAccountid={1}&classId={2}", param.AccountId, param.OtherAccountId,param.ClassId);
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // The payload type is NEAccountOwnOtherModel, unlike the class-level check, which uses
            // NEAccountClassModel.
            var model = JsonConvert.DeserializeObject<ClientResult<NEAccountOwnOtherModel>>(json);
            HandleRequestResult(model);
        }
    }
}
