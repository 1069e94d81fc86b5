// Stand-in for CefSharp's IsBrowserInitializedChangedEventArgs (not served by any package registry): only the members VeldaRel uses.
using System;

namespace CefSharp
{
    public class IsBrowserInitializedChangedEventArgs : EventArgs
    {
        public IsBrowserInitializedChangedEventArgs(bool isBrowserInitialized)
        {
            IsBrowserInitialized = isBrowserInitialized;
        }

        public bool IsBrowserInitialized { get; private set; }
    }
}
