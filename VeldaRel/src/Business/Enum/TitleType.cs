/*
 * Title content kinds, with the same names and numbers as AnswerType.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum TitleType
    {
        None,
        Image,
        Text,
        Whiteboard
    }
}
