using System;

namespace VeldaRel.Annotations
{
    /// <summary>
    /// ASP.NET MVC annotation. Allows to define nested sections that acts as RenderSection statements. 
    /// </summary>
    /// <example><![CDATA[
    /// [RazorSection]
    /// Action<DropDownListRenderSettings<TItem, TValue>> RenderSettings { get; set; }
    /// ]]></example>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute
    {
    }
}
