/*
 * Plain or associated publishing; Publish is 0, the default.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum PublishType
    {
        Publish,
        AssociationPublish
    }
}
