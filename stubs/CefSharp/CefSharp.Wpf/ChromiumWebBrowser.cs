// Stand-in for CefSharp.Wpf's ChromiumWebBrowser (not served by any package registry): only the members VeldaRel uses. No Chromium
// engine is behind it: each address counts as loaded at once and every script reports failure, so the question pages load empty.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IDisposable
    {
        private string _address;

        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    var handler = FrameLoadEnd;
                    if (handler != null) handler(this, new FrameLoadEndEventArgs());
                }));
            }
        }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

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

        public void Dispose()
        {
            FrameLoadEnd = null;
        }
    }
}
