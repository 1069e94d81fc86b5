/*
 * Hosts a CefSharp ChromiumWebBrowser, created on the question page address and placed in
 * WebResourceHost, and turns calls from the page's script object into this control's events.
 * FrameLoadEnd is raised once the browser is initialized and a frame has loaded, whichever comes
 * last, but not after Dispose. The page's picture request opens a file dialog through a short
 * delay timer, and its photo request opens a photo viewer. Both remember the layer name passed in
 * and hand it back with the result. While the photo viewer is open, the live browser is replaced
 * by a still screenshot.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VeldaRel.Common;
using VeldaRel.Common.Win32;
using VeldaRel.Common.Other;
using VeldaRel.Component.Photo;
using VeldaRel.Views.Common.Messge;
using VeldaRel.Views.Container;

namespace VeldaRel.Component.QuestionHtml
{
    public partial class HtmlChromiumBrowser
    {
        public delegate void FrameLoadEndEventHandle();

        public HtmlChromiumBrowser()
        {
            InitializeComponent();
            _chromium = new CefSharp.WinForms.ChromiumWebBrowser(
                VeldaRel.Common.Const.SitePathConst.QuestionHtml)
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
            };
            WebResourceHost.Child = _chromium;
            _chromium.IsBrowserInitializedChanged += _chromium_IsBrowserInitializedChanged;
            _chromium.FrameLoadEnd += Chromium_FrameLoadEnd;
            QuestionHtmlCallbackObjectForJs obj = new QuestionHtmlCallbackObjectForJs();
            obj.TurnLeft += Obj_TurnLeft;
            obj.TurnRight += Obj_TurnRight;
            obj.ChoosePhoto += Obj_ChoosePhoto;
            obj.ChoosePicture += Obj_ChoosePicture;
            // The page script reaches obj as callbackObj; its four events are forwarded to the
            // handlers below.
            _chromium.RegisterJsObject("callbackObj", obj, true);
            _insertImageFileTimer.TimerTick += _insertImageFileTimer_TimerTick;
        }

        private CefSharp.WinForms.ChromiumWebBrowser _chromium;
        /// <summary>
        /// Started by the page's picture request; its tick opens the file dialog.
        /// </summary>
        private readonly DelayTimer _insertImageFileTimer = new DelayTimer(100);
        /// <summary>
        /// Layer name from the most recent picture or photo request; a later request overwrites it
        /// before an earlier result comes back.
        /// </summary>
        private string _layername;
        /// <summary>
        /// _fileInserting prevents a second dialog while one is open, _dispose stops FrameLoadEnd
        /// after Dispose, and _loaded records that a frame finished loading since the last Address
        /// change.
        /// </summary>
        private bool _fileInserting;
        private bool _dispose;
        private bool _loaded;
        private VeldaRel.Component.Photo.PhotoViewer _photoViewer;

        /// <summary>
        /// Opens the picture dialog unless one is already open. An empty or blank path, as from a
        /// cancelled dialog, raises nothing. A chosen file is raised through SelectPicture on this
        /// control's dispatcher, together with _layername as read when that queued call runs.
        /// </summary>
        private bool _insertImageFileTimer_TimerTick()
        {
            if (_fileInserting)
            {
                return true;
            }
            _fileInserting = true;
            string file = FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
            if (string.IsNullOrWhiteSpace(file))
            {
                _fileInserting = false;
                return true;
            }
            _fileInserting = false;
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                OnSelectPicture(file, _layername);
            }));
            return true;
        }

        /// <summary>
        /// Sets the flag at once so late load events raise nothing, and queues the teardown at
        /// background priority. The host is detached before the browser is disposed, and the null
        /// check makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            _dispose = true;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                if (_chromium == null)
                {
                    return;
                }
                WebResourceHost.Child = null;
                _chromium.Dispose();
                _chromium = null;
            }));
        }

        /// <summary>
        /// Initialization and frame load can arrive in either order, so each handler checks both
        /// conditions and whichever arrives later raises the event.
        /// </summary>
        private void _chromium_IsBrowserInitializedChanged(object sender, CefSharp.IsBrowserInitializedChangedEventArgs e)
        {
            if (e.IsBrowserInitialized
                && _loaded
                && !_dispose)
            {
                OnFrameLoadEnd();
            }
        }

        private void Chromium_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            _loaded = true;
            if (_chromium.IsBrowserInitialized
                && _loaded
                && !_dispose)
            {
                OnFrameLoadEnd();
            }
        }

        public event HtmlChromiumBrowser.FrameLoadEndEventHandle FrameLoadEnd;

        protected virtual void OnFrameLoadEnd()
        {
            try
            {
                // Passes the browser's native window handle to
                // ChildWindows.CloseAllHwndTabletProperty; a failure there is logged, and
                // FrameLoadEnd is still raised.
                IntPtr browserHandle = _chromium.GetBrowser().GetHost().GetWindowHandle();
                VeldaRel.Common.Win32.ChildWindows.CloseAllHwndTabletProperty(browserHandle);
            }
            catch (Exception exp)
            {
                VeldaRel.Log.LogHelper.WriteException(exp);
            }
            FrameLoadEnd ?.Invoke();
        }

        /// <summary>
        /// Null once the queued Dispose teardown has run.
        /// </summary>
        public CefSharp.WinForms.ChromiumWebBrowser Chromium
        {
            get { return _chromium; }
        }

        /// <summary>
        /// Clears _loaded before loading, so FrameLoadEnd waits for the new page.
        /// </summary>
        public string Address
        {
            set
            {
                _loaded = false;
                _chromium.Load(value);
            }
        }

        private bool _show = true;

        /// <summary>
        /// Repeated calls with the same value do nothing. Hiding puts a screenshot of the page into
        /// ImageResource when a page has loaded and the browser is initialized, clears the image
        /// otherwise, and then hides the host. Showing clears the image, makes the host visible and
        /// runs an immediate layout pass.
        /// </summary>
        public void ShowChromium(bool show)
        {
            if (_show == show)
            {
                return;
            }
            _show = show;
            if (show)
            {
                ImageResource.Source = null;
                WebResourceHost.Visibility = Visibility.Visible;
                WebResourceHost.UpdateLayout();
            }
            else
            {
                if (_loaded && _chromium.IsBrowserInitialized)
                {
                    ImageResource.Source = WebScreenshot.SnapshotToImage(Chromium);
                }
                else
                {
                    ImageResource.Source = null;
                }
                WebResourceHost.Visibility = Visibility.Hidden;
            }
        }

        private void Obj_TurnLeft(string msg)
        {
            OnTurnLeft();
        }

        private void Obj_TurnRight(string msg)
        {
            OnTurnRight();
        }

        private void Obj_ChoosePicture(string layername)
        {
            _layername = layername;
            _insertImageFileTimer.Start();
        }

        /// <summary>
        /// Opens the photo viewer only when PhotoViewer.HadVideoCapture reports a device; otherwise
        /// it shows a message box over the main window.
        /// </summary>
        private void Obj_ChoosePhoto(string layername)
        {
            _layername = layername;
            if (VeldaRel.Component.Photo.PhotoViewer.HadVideoCapture())
            {
                ShowPhotoViewer();
            }
            else
            {
                VeldaRel.Views.Common.Messge.UserMessageBox.Show(
                    Application.Current.MainWindow,
                    "未找到拍照设备！请确保您的设备能够正常工作。", "", false, true);
            }
        }

        /// <summary>
        /// Swaps in the screenshot, then creates the viewer only once; a call while one is open
        /// keeps the existing viewer.
        /// </summary>
        private void ShowPhotoViewer()
        {
            ShowChromium(false);
            if (_photoViewer == null)
            {
                _photoViewer = ViewManager.Instance().Add<PhotoViewer>();
                _photoViewer.Init();
                _photoViewer.PhotoFinish += PhotoViewer_PhotoFinish;
            }
        }

        /// <summary>
        /// Restores the live browser and removes the viewer, unsubscribing first so the viewer
        /// raises nothing to this control afterwards.
        /// </summary>
        private void HidePhotoViewer()
        {
            ShowChromium(true);
            if (_photoViewer != null)
            {
                _photoViewer.PhotoFinish -= PhotoViewer_PhotoFinish;
                ViewManager.Instance().Remove(_photoViewer);
                _photoViewer = null;
            }
        }

        /// <summary>
        /// Raises PhotoFinish with the stored layer name before tearing the viewer down.
        /// </summary>
        private void PhotoViewer_PhotoFinish(bool ok, BitmapImage image)
        {
            OnPhotoFinish(ok, image, _layername);
            HidePhotoViewer();
        }

        public event Action TurnLeft;

        protected virtual void OnTurnLeft()
        {
            TurnLeft ?.Invoke();
        }

        public event Action TurnRight;

        protected virtual void OnTurnRight()
        {
            TurnRight ?.Invoke();
        }

        public event Action<bool, BitmapImage, string> PhotoFinish;

        protected virtual void OnPhotoFinish(bool ok, BitmapImage image, string layername)
        {
            PhotoFinish ?.Invoke(ok, image, layername);
        }

        public event Action<string, string> SelectPicture;

        protected virtual void OnSelectPicture(string file, string layername)
        {
            SelectPicture ?.Invoke(file, layername);
        }
    }
}
