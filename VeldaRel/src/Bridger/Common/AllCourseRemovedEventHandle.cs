namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// A course manager was emptied. Also the native callback form.
    /// </summary>
    public delegate void AllCourseRemovedEventHandle();
}
