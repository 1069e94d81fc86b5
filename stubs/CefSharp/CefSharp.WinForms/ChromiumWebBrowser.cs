// Stand-in for CefSharp.WinForms' ChromiumWebBrowser (not served by any package registry): only the members VeldaRel uses. No Chromium
// engine is behind it: the browser counts as initialised once its window exists, each address as loaded at once, and every
// script reports failure.
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IBrowser, IBrowserHost
    {
        public ChromiumWebBrowser(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }

        public bool IsBrowserInitialized { get; private set; }

        public event EventHandler<IsBrowserInitializedChangedEventArgs> IsBrowserInitializedChanged;

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            IsBrowserInitialized = true;
            var handler = IsBrowserInitializedChanged;
            if (handler != null) handler(this, new IsBrowserInitializedChangedEventArgs(true));
            Load(Address);
        }

        public void Load(string url)
        {
            Address = url;
            if (!IsHandleCreated)
                return;
            BeginInvoke((Action)(() =>
            {
                var handler = FrameLoadEnd;
                if (handler != null) handler(this, new FrameLoadEndEventArgs());
            }));
        }

        /// <summary>
        /// Without a page engine no script can reach the object.
        /// </summary>
        public void RegisterJsObject(string name, object objectToBind, bool camelCaseJavascriptNames = true)
        {
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null)
        {
            return Task.FromResult(new JavascriptResponse { Success = false });
        }

        public IBrowser GetBrowser()
        {
            return this;
        }

        IBrowserHost IBrowser.GetHost()
        {
            return this;
        }

        IntPtr IBrowserHost.GetWindowHandle()
        {
            return Handle;
        }
    }
}
