/*
 * Course kinds for relating: Cloud is 0 and Resource 1, whereas CourseSourceType gives them 1 and
 * 2.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum RelateCourseType
    {
        Cloud,
        Resource
    }
}
