/*
 * Posts a new notice to a public endpoint with a token. PostParam builds a fresh AddNoticeParams
 * rather than changing the caller's object.
 */
using System;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfAddNotice : Command<ClientResult<int>>
    {
        public CommandOfAddNotice()
        {
            this.Uid = (int)CmdType.AddNotice;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Public/AddNotice";
        }
        public override object PostParam()
        {
            var param = (AddNoticeParams)DeliveryParam;
            // Only the string fields Content, ClassIds and Guid pass through GetUrlUtf8String.
            // Type, SubjectId and TeacherId are copied unchanged, and the original DeliveryParam
            // is left as it was.
            var newParam = new AddNoticeParams
            {
                Content = DradarelStringConverter.GetUrlUtf8String(param.Content),
                Type = param.Type,
                SubjectId = param.SubjectId,
                ClassIds = DradarelStringConverter.GetUrlUtf8String(param.ClassIds),
                TeacherId = param.TeacherId,
                Guid = DradarelStringConverter.GetUrlUtf8String(param.Guid)
            };
            return newParam;
        }
    }
}
