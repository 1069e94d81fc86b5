using System;

namespace VeldaRel.Annotations
{
    /// <summary>
    /// ASP.NET annotation. Indicates that marked element could contain an HTML attribute value. 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.Field, Inherited = true)]
    public sealed class HtmlAttributeValueAttribute : Attribute
    {
        /// <summary>
        /// Name is set only here, and its private setter keeps it fixed for the attribute's
        /// lifetime.
        /// </summary>
        public HtmlAttributeValueAttribute([NotNull] string name)
        {
            Name = name;
        }

        [NotNull]
        public string Name { get; private set; }
    }
}
