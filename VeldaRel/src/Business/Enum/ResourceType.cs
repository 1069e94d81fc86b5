/*
 * Resource kinds 1 to 3; a zeroed value is not a member.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum ResourceType
    {
        Plan = 1,
        Design = 2,
        Course = 3
    }
}
