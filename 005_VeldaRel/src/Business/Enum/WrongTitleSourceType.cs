using System;
namespace VeldaRel.Business.Enum
{
    public enum WrongTitleSourceType
    {
        /// <summary>
        /// Values start at 1; 0, the default, matches no member.
        /// </summary>
        Activity = 1,
        Course = 2
    }
}
