/*
 * Message categories run from 1 to 4, so a zeroed value matches none of them.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum NeMsgType
    {
        System = 1,
        Notice = 2,
        Class = 3,
        Person = 4,
    }
}
