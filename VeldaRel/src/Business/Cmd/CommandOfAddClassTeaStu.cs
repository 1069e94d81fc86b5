/*
 * Adds a class–teacher link by POSTing to the public endpoint with a token; the reply holds a
 * JoinClassModel, and the body is whatever the base command sends.
 */
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 添加班级教师关系
    /// </summary>
    public class CommandOfAddClassTeaStu : Command<ClientResult<JoinClassModel>>
    {
        public CommandOfAddClassTeaStu()
        {
            Uid = 114;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Public/AddClassTeaStu";
        }
    }
}
