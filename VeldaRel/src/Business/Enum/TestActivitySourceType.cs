/*
 * Activity origin, Local 0 or Cloud 1, numbered like QuestionSourceType.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum TestActivitySourceType
    {
        Local,
        Cloud
    }
}
