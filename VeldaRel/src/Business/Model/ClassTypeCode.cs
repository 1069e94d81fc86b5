/*
 * Class kinds with fixed codes from 1, so the default 0 names no member.
 */
namespace VeldaRel.Business.Model
{
    public enum ClassTypeCode
    {
        Normal = 1,
        Public = 2,
        Trial = 3,
        Shiyong = 4
    }
}
