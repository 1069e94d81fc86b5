/*
 * Image and text display kinds, with both combined orders; None is 0.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum ShowType
    {
        None,
        Image,
        Text,
        ImageText,
        TextImage,
    }
}
