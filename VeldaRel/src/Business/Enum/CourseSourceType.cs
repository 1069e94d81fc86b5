/*
 * Course origins numbered 0 to 2; Local is the default value.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum CourseSourceType
    {
        Local,
        Cloud,
        Resource
    }
}
