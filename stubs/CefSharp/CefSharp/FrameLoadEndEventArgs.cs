// Stand-in for CefSharp's FrameLoadEndEventArgs (not served by any package registry): VeldaRel only names it in handlers.
using System;

namespace CefSharp
{
    public class FrameLoadEndEventArgs : EventArgs
    {
    }
}
