/*
 * Load progress states 0 to 2; Loading is the default value.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum LoadState
    {
        Loading,
        Repeat,
        Complete
    }

}
