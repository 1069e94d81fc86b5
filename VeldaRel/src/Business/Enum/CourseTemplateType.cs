/*
 * Four template origins; unlike CourseSourceType, Offline takes 0 and Local is 1.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum CourseTemplateType
    {
        Offline,
        Local,
        Cloud,
        Resource
    }
}
