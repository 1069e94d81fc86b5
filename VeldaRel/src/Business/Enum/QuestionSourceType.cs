/*
 * Question origin, Local 0 or Cloud 1, numbered the same as TestActivitySourceType.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum QuestionSourceType
    {
        Local,
        Cloud
    }
}
