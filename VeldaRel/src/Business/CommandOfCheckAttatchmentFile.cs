/*
 * Sends a GET to api/Teacher/IsAttachmentsUpload for the guid held in UriParam and reads the reply
 * as a ClientResult of CheckPlanDesignModel.
 */
using System;
using System.Net.Http;
using VeldaRel.Business.Model;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfCheckAttatchmentFile : Command
    {
        public CommandOfCheckAttatchmentFile()
        {
            Uid = 88;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must hold a string or null; any other type throws InvalidCastException
            // before a URI exists.
            var guid = (string)UriParam;

            // The type=3 value is fixed. A null guid formats as an empty value, giving
            // "...?guid=&type=3".
            string uri = string.Format("api/Teacher/IsAttachmentsUpload?guid={0}&type=3", guid);

            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var model = JsonConvert.DeserializeObject<ClientResult<CheckPlanDesignModel>>(json);
            HandleRequestResult(model);
        }
    }
}
