/*
 * Audit states; None is -1, so a zeroed value reads as Untreated.
 */
namespace VeldaRel.ViewModel.Ne
{
    public enum AuditStatus
    {
        None = -1,
        Untreated = 0, //未审核
        Agree = 1,     //通过
        Refuse = 2,     //拒绝
    }
}
