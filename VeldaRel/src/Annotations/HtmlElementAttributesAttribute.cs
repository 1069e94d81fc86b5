using System;

namespace VeldaRel.Annotations
{
    /// <summary>
    /// ASP.NET annotation. Indicates that the value of marked element could contain an HTML.
    /// <para>
    /// Use this annotation to specify custom HTML attributes, that will be recognized by the Razor editor.
    /// </para>
    /// </summary>
    /// <example><![CDATA[
    /// [HtmlElementAttributes("div")]
    /// public Dictionary<string, string> NavItemAttributes
    /// {
    ///   get { return new Dictionary<string, string> { { "class", "dropdown" } }; }
    /// }
    /// ]]></example>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.Field, Inherited = true)]
    public sealed class HtmlElementAttributesAttribute : Attribute
    {
        /// <summary>
        /// The parameterless form applies the annotation without naming an element. The other form
        /// records the element name in Name, whose private setter fixes it once the attribute is
        /// built.
        /// </summary>
        public HtmlElementAttributesAttribute() { }
        public HtmlElementAttributesAttribute([NotNull] string name)
        {
            Name = name;
        }

        [NotNull]
        public string Name { get; private set; }
    }
}
