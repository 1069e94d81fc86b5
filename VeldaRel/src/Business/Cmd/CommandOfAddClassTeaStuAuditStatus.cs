/*
 * Sets the audit status of a class–teacher link with a tokened GET, taking both query values from
 * an AuditingParams in UriParam.
 */
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfAddClassTeaStuAuditStatus : Command<ClientResult<bool>>
    {
        public CommandOfAddClassTeaStuAuditStatus()
        {
            Uid = 119;
            WithoutToken = false;
            Type = RequestType.Get;
        }
        public override string Uri()
        {
            var param = (AuditingParams)UriParam;
            // For example, Id 5 and Status 1 give
            // "...AddClassTeaStuAuditStatus?classTeaStuId=5&auditStatus=1".
            return string.Format("api/Public/AddClassTeaStuAuditStatus?classTeaStuId={0}&auditStatus={1}", param.Id, param.Status);

        }
    }
}
