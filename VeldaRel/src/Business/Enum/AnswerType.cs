/*
 * Answer content kinds 0 to 3, with None as the default.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum AnswerType
    {
        None,
        Image,
        Text,
        Whiteboard
    }
}
