/*
 * Sends a posted notice to api/Public/AddNotice: PostParam builds a fresh AddNoticeParams from
 * DeliveryParam, and the reply is read as ClientResult<int> and handed to HandleRequestResult.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;

namespace VeldaRel.Business
{
    /// <summary>
    /// 提交学校公告
    /// </summary>
    public class CommandOfAddNotice:Command
    {
        public CommandOfAddNotice()
        {
            this.Uid = 51;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Public/AddNotice";
        }

        public override object PostParam()
        {
            AddNoticeParams ap = (AddNoticeParams)this.DeliveryParam;
            // A new object is built instead of changing DeliveryParam, so the caller's params keep
            // their raw text. Content, ClassIds and Guid pass through GetUrlUtf8String, while the
            // ids and Type are copied as they are.
            AddNoticeParams ap2 = new AddNoticeParams
            {
                Content = DradarelStringConverter.GetUrlUtf8String(ap.Content),
                Type = ap.Type,
                SubjectId = ap.SubjectId,
                ClassIds = DradarelStringConverter.GetUrlUtf8String(ap.ClassIds),
                TeacherId = ap.TeacherId,
                Guid = DradarelStringConverter.GetUrlUtf8String(ap.Guid)
            };
            return ap2;
        }

        protected override void HandleResponseContent(string json)
        {
            ClientResult<int> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<int>>(json);
            this.HandleRequestResult(result);
        }

    }
}
