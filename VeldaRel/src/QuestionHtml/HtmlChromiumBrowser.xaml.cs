/*
 * Hosts a CefSharp WinForms browser inside the WPF control through webResourceHost. It raises
 * FrameLoadEnd only once a frame has finished loading and the browser reports itself initialized,
 * whichever of the two happens last. ShowChromium swaps the live browser for a screenshot in
 * imageResource while it is hidden. Dispose flags the control at once and tears the browser down
 * later on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Forms;

using CefSharp;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.QuestionHtml
{
    public partial class HtmlChromiumBrowser
    {
        public delegate void FrameLoadEndEventHandle();

        /// <summary>
        /// Set to null by the work that Dispose queues, after the browser has been detached and
        /// disposed.
        /// </summary>
        private CefSharp.WinForms.ChromiumWebBrowser _chromium;

        public HtmlChromiumBrowser()
        {
            InitializeComponent();
            _chromium = new CefSharp.WinForms.ChromiumWebBrowser(SiteConst.QuestionHtml)
            {
                Dock = DockStyle.Fill,
            };
            // The WinForms browser is placed in the host so it can sit in the WPF tree, and Dock
            // Fill makes it cover the whole host.
            webResourceHost.Child = _chromium;
            _chromium.IsBrowserInitializedChanged += _chromium_IsBrowserInitializedChanged;
            _chromium.FrameLoadEnd += Chromium_FrameLoadEnd;
        }
        /// <summary>
        /// Once true, neither load handler raises FrameLoadEnd again, even though the browser is
        /// only disposed later.
        /// </summary>
        private bool _dispose;
        private bool _loaded = false;
        /// <summary>
        /// Starts true to match the visible host, so a first ShowChromium(true) returns without
        /// doing anything.
        /// </summary>
        private bool _show = true;
        public void Dispose()
        {
            // Set before the queued work so that load events arriving in the meantime stop raising
            // FrameLoadEnd.
            _dispose = true;

            // Background priority lets pending higher-priority dispatcher work run first. A second
            // Dispose queues another action, which finds _chromium null and returns.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (_chromium == null)
                    return;
                webResourceHost.Child = null;
                _chromium.Dispose();
                _chromium = null;
            }));
        }
        private void _chromium_IsBrowserInitializedChanged(object sender, IsBrowserInitializedChangedEventArgs e)
        {
            // Covers the order where the frame finished loading before the browser reported itself
            // initialized.
            if (e.IsBrowserInitialized && _loaded && _dispose == false)
            {
                OnFrameLoadEnd();
            }
        }
        private void Chromium_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // Set on every frame load end, so after initialization each later load raises
            // FrameLoadEnd again.
            _loaded = true;
            if (_chromium.IsBrowserInitialized && _loaded && _dispose == false)
            {
                OnFrameLoadEnd();
            }
        }
        public event FrameLoadEndEventHandle FrameLoadEnd;
        protected virtual void OnFrameLoadEnd()
        {
            FrameLoadEnd?.Invoke();
        }
        public CefSharp.WinForms.ChromiumWebBrowser Chromium
        {
            get
            {
                return _chromium;
            }
        }
        public string Address
        {
            set
            {
            }
        }
        public void ShowChromium(bool show)
        {
            if (_show == show)
                return;
            _show = show;
            if (show)
            {
                imageResource.Source = null;
                webResourceHost.Visibility = Visibility.Visible;
            }
            else
            {
                // A screenshot is taken only when a frame has loaded and the browser is
                // initialized; otherwise the image is cleared while the host is hidden.
                if (_loaded && _chromium.IsBrowserInitialized)
                {
                    imageResource.Source = WebScreenshot.SnapshotToImage(Chromium);
                }
                else
                    imageResource.Source = null;
                webResourceHost.Visibility = Visibility.Hidden;
            }
        }
    }
}
