// Stand-in for CefSharp's JavascriptResponse (not served by any package registry): only the members VeldaRel uses.
namespace CefSharp
{
    /// <summary>
    /// The outcome of a script run in the page.
    /// </summary>
    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public object Result { get; set; }
    }
}
