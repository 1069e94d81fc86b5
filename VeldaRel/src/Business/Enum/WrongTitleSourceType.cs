using System;
namespace VeldaRel.Business.Enum
{
    public enum WrongTitleSourceType
    {
        /// <summary>
        /// No is 0, the default.
        /// </summary>
        No = 0,
        Activity = 1,
        Course = 2
    }
}
