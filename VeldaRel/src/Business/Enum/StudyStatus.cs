/*
 * Study states; Default is 0, so an unset value reads as Default.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum StudyStatus
    {
        Default = 0,
        Studied = 1,
        ToStudy = 2,
    }
}
