/*
 * Callback signatures for a video import task, content-type codes, and a delegate that turns a
 * request object into a response.
 */
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger.Video
{
    /// <summary>
    /// Each import callback returns an int to its caller.
    /// </summary>
    public delegate int ImportProgressChangedEventHandle(DradarelBaiduVideoImportTask task, float progress);
    /// <summary>
    /// LPStr marshals the text as a null-terminated ANSI string when native code calls this
    /// delegate.
    /// </summary>
    public delegate int ImportStateChangedEventHandle(DradarelBaiduVideoImportTask task, [In, MarshalAs(UnmanagedType.LPStr)] string stateDescription);
    public delegate int ImportCompletedEventHandle(DradarelBaiduVideoImportTask task, bool suc, [In, MarshalAs(UnmanagedType.LPStr)] string errorDescription);

    /// <summary>
    /// Explicit values pin each member to a fixed integer, from None = 0 to DownloadFile = 5.
    /// </summary>
    public enum DradarelHttpContentType
    {
        DradarelHttpContentTypeNone = 0,
        DradarelHttpContentTypeStandardHttp = 1,
        DradarelHttpContentTypeJson = 2,
        DradarelHttpContentTypeFile = 3,
        DradarelHttpContentTypeParam = 4,
        DradarelHttpContentTypeDownloadFile = 5
    };

    public delegate DradarelHttpResponse SendHttpRequestEventHandle(DradarelHttpRequest request);
}
