/*
 * Kinds of data a dropdown can hold; Account is 0, the default.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum DropDataType
    {
        Account,
        AgencyCode,
        AgencyAccount
    }
}
