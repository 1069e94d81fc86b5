/*
 * Creates a class by POSTing an OpenClassParams body to the public endpoint with a token.
 * PostParam copies the caller's values into a new object, converts the class name, and fixes some
 * fields whatever the caller supplied.
 */
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 创建班级
    /// </summary>
    public class CommandOfAddClassGrade : Command<ClientResult<int>>
    {
        public CommandOfAddClassGrade()
        {
            Uid = 118;
            WithoutToken = false;
            Type = RequestType.Post;
        }
        public override object PostParam()
        {
            // DeliveryParam must be an OpenClassParams; any other type makes this cast throw.
            var param = (OpenClassParams)DeliveryParam;
            // CreaterId is always the current user's id and FreeOrNot is always 2. Name is the
            // only field passed through GetUrlUtf8String; ids, EndTime, IsOnlyGK and PicUrl are
            // copied as they are.
            OpenClassParams model = new OpenClassParams
            {
                CreaterId = UserConfigInfos.Instance().Id,
                SchoolId = param.SchoolId,
                SchoolStageId = param.SchoolStageId,
                GradeId = param.GradeId,
                CommonTypeId = param.CommonTypeId,
                Name = DradarelStringConverter.GetUrlUtf8String(param.Name),
                FreeOrNot = 2,
                EndTime = param.EndTime,
                IsOnlyGK = param.IsOnlyGK,
                PicUrl = param.PicUrl
            };


            return model;
        }
        public override string Uri()
        {
            return "api/Public/AddClassGrade";
        }
    }
}
