/*
 * Two tokened GETs share one result type, a list of CommonTypeModel, and both call
 * GetCommonTypeList. The only difference between them is the fixed type value in the query string.
 */
using System.Collections.Generic;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获得所有班级认证类型
    /// </summary>
    public class CommandOfGetCommonTypeListIsOtherCertificates : Command<ClientResult<IList<CommonTypeModel>>>
    {
        public CommandOfGetCommonTypeListIsOtherCertificates()
        {
            Uid = 120;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            // Type 30 selects the certificate types.
            return "api/TopUp/GetCommonTypeList?type=30";
        }
    }

    /// <summary>
    /// Inherits the result type from the certificate command and overrides Uri to ask for type 1.
    /// Its constructor sets the same values the base constructor already set.
    /// </summary>
    public class CommandOfGetCommonTypeListIsClassTypes : CommandOfGetCommonTypeListIsOtherCertificates
    {
        public CommandOfGetCommonTypeListIsClassTypes()
        {
            Uid = 120;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            return "api/TopUp/GetCommonTypeList?type=1";

        }
    }
}
