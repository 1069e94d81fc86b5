/*
 * Sort orders start at 1, so the default value 0 matches neither member.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum ResourceSortType
    {
        Latest = 1,
        Hottest = 2
    }
}
