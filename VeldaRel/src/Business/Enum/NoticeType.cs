/*
 * Notice scope, 1 or 2; the default value 0 is not a member.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum NoticeType
    {
        Class = 1,
        Subject = 2
    }
}
