// Stand-in for CefSharp's IBrowserHost (not served by any package registry): only the members VeldaRel uses.
using System;

namespace CefSharp
{
    public interface IBrowserHost
    {
        IntPtr GetWindowHandle();
    }
}
