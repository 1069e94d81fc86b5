/*
 * Account origin; values start at 1, so a zeroed value matches no member.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum AccountSourceType
    {
        System = 1,
        Register = 2
    }
}
