/*
 * Adds to a student's wrong-question collection by POSTing to the student endpoint with a token;
 * the reply is a plain ClientResult with no typed payload.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 错题集
    /// </summary>
    public class CommandOfAddWrongTitle : Command<ClientResult>
    {
        public CommandOfAddWrongTitle()
        {
            Uid = 99;
            WithoutToken = false;
            Type = RequestType.Post;
        }


        public override string Uri()
        {
            return "api/Student/AddWrongTitle";

        }
    }
}
