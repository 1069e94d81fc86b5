/*
 * Client platforms numbered 0 to 4; Windows is the default value.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum SoftwareType
    {
        Windows,
        AndroidPad,
        AndroidPhone,
        IosPad,
        IosPhone
    }
}
