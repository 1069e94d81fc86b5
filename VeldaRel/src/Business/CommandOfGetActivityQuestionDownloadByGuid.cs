/*
 * Builds a BaseCommandOfGetQuestionInfo that fetches a question by guid from
 * api/Activity/GetQuestionDownloadByGuid; response parsing is left to the base class.
 */
using System;
using VeldaRel.Business.Model;
using Newtonsoft.Json;

namespace VeldaRel.Business
{
    public class CommandOfGetActivityQuestionDownloadByGuid : BaseCommandOfGetQuestionInfo
    {
        public CommandOfGetActivityQuestionDownloadByGuid()
            : base(CmdType.GetActivityDownload)
        {

        }
        public override string Uri()
        {
            // A null guid concatenates as empty, leaving "...?guid=" at the end.
            var guid = (string)UriParam;
            string uri = "api/Activity/GetQuestionDownloadByGuid?guid=" + guid;
            return uri;
        }
    }
}
