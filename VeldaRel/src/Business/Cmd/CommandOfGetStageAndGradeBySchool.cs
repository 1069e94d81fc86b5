/*
 * Fetches the stages and grades of one school as an OpenClassFilterModel with a tokened GET;
 * UriParam must be a boxed int school id.
 */
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 根据学校id获取学段年级
    /// </summary>
    public class CommandOfGetStageAndGradeBySchool : Command<ClientResult<OpenClassFilterModel>>
    {
        public CommandOfGetStageAndGradeBySchool()
        {
            Uid = 116;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {

            return string.Format("api/Public/GetStageAndGradeBySchool?schoolid={0}", (int)UriParam);

        }
    }
}
