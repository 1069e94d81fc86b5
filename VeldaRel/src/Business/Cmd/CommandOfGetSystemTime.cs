/*
 * Fetches the server's current time as a DateTime with a tokened GET that has no parameters. The
 * reply is parsed by the base command.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取系统时间
    /// </summary>
    public class CommandOfGetSystemTime : Command<ClientResult<DateTime>>
    {
        public CommandOfGetSystemTime()
        {
            Uid = 107;
            WithoutToken = false;
            Type = RequestType.Get;
        }


        public override string Uri()
        {
            string uri = "api/Public/GetSystemTime";
            return uri;
        }
    }
}
