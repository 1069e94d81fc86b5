/*
 * Comment policy values 0 to 3; None is the default 0.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum CommentMode
    {
        None,
        Optional,
        Required,
        Forbid
    }
}
