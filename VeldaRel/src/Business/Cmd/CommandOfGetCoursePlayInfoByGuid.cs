/*
 * Keeps the parent's tokenless GET setup but sends UriParam as a guid string.
 */
using System;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfGetCoursePlayInfoByGuid : CommandOfGetCoursePlayInfo
    {
        public override string Uri()
        {
            return "api/Public/GetCourseAndFileInfoByGuid?guid=" + (string)UriParam;
        }
    }
}
