using System;

namespace VeldaRel.Annotations
{
    /// <summary>
    /// Indicates that the method is used to notify that some property value changed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
