/*
 * Sends a client authentication request as a tokened POST to the public endpoint. The caller puts
 * an AuthenticationByClientParams in DeliveryParam, and PostParam copies it into a new object to
 * use as the body. Text fields are converted with DradarelStringConverter.GetUrlUtf8String and the
 * account id is taken from the current user settings.
 */
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 认证
    /// </summary>
    public class CommandOfAddAuthenticationByClient : Command<ClientResult<int>>
    {
        public CommandOfAddAuthenticationByClient()
        {
            Uid = 117;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override object PostParam()
        {
            // DeliveryParam must be an AuthenticationByClientParams, or this cast throws
            // InvalidCastException before any request is built.
            var param = (AuthenticationByClientParams)DeliveryParam;
            // AccountId always comes from UserConfigInfos.Instance(), so any id the caller set is
            // ignored. PersonIdentityPic is copied without conversion, while every other text
            // field goes through GetUrlUtf8String.
            AuthenticationByClientParams model = new AuthenticationByClientParams
            {
                AccountId = UserConfigInfos.Instance().Id,
                ContactsName = DradarelStringConverter.GetUrlUtf8String(param.ContactsName),
                ContactsPhone = DradarelStringConverter.GetUrlUtf8String(param.ContactsPhone),
                SchoolName = DradarelStringConverter.GetUrlUtf8String(param.SchoolName),
                PersonIdentity = DradarelStringConverter.GetUrlUtf8String(param.PersonIdentity),
                PersonIdentityPic = param.PersonIdentityPic,
                IdTypes = DradarelStringConverter.GetUrlUtf8String(param.IdTypes),
                IdNumber = DradarelStringConverter.GetUrlUtf8String(param.IdNumber)
            };


            return model;
        }
        public override string Uri()
        {
            return "api/Public/AddAuthenticationByClient";
        }
    }
}
