/*
 * Sends a POST to api/Public/AddClassTeaStu, reads the reply as a ClientResult wrapping a
 * JoinClassModel, and hands it to the shared HandleRequestResult.
 */
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Util.Paged;
using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace VeldaRel.Business
{
    /// <summary>加入班级
    /// </summary>
    public class CommandOfAddClassTeaStu : Command
    {
        public CommandOfAddClassTeaStu()
        {
            Uid = 112;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            // The path is fixed and UriParam is never read, so the request carries no query
            // string.
            var uri = "api/Public/AddClassTeaStu";
            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            // Deserialization errors are not caught here and propagate to whatever invoked
            // HandleResponseContent.
            var model = JsonConvert.DeserializeObject<ClientResult<JoinClassModel>>(json);
            HandleRequestResult(model);
        }
    }
}
