/*
 * Records course viewing by POSTing to the public watch-record endpoint with a token; the reply is
 * a plain ClientResult and the body comes from the base command.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 学习记录
    /// </summary>
    public class CommandOfAddCourseWatchRecord : Command<ClientResult>
    {
        public CommandOfAddCourseWatchRecord()
        {
            Uid = 98;
            WithoutToken = false;
            Type = RequestType.Post;
        }


        public override string Uri()
        {
            return "api/Public/AddCourseWatchRecord";

        }
    }
}
