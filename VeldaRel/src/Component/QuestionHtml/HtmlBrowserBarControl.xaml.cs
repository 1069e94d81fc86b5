/*
 * Drives the pen settings of an HTML whiteboard from a toolbar. The toolbar targets either a
 * ChromiumWebBrowser or an HtmlChromiumBrowser, and the setter overloads null out the other one. A
 * BrowserBarStateManager keeps the pen mode and the per-mode sizes and colors. Toolbar clicks, the
 * size popup and the color selector first update the manager and then push mode, width and color
 * to the page through the JS helpers. The helpers drop every call until SetLoadHtmlEnd runs, and
 * that call replays the stored state through Config. Widths come from SiteConst weight tables,
 * indexed by the PenSize value cast to int.
 */
using System.Windows;
using System.Windows.Controls;
using CefSharp.Wpf;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using VeldaRel.Views.Common.Record;

namespace VeldaRel.Component.QuestionHtml
{
    /// <summary>
    /// HtmlBrowserBarControl.xaml 的交互逻辑
    /// </summary>
    public partial class HtmlBrowserBarControl : UserControl
    {
        #region Field

        private BrowserBarStateManager _manager;
        private ChromiumWebBrowser _chromium;
        private HtmlChromiumBrowser _browser;
        private bool _isLoadHtmlEnd = false;

        private PenSizeSelectPop _penSizeSelectPop;

        #endregion

        #region Ctor
        public HtmlBrowserBarControl()
        {
            InitializeComponent();

            // The hand button is shown only when SystemParameters reports a tablet PC; otherwise
            // it is collapsed and takes no layout space.
            this.HandeButton.Visibility = SystemParameters.IsTabletPC ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Binds to a ChromiumWebBrowser and clears _browser, so the JS helpers reach just this one
        /// target, then reapplies the stored state.
        /// </summary>
        public void SetStateManaager(BrowserBarStateManager manager, ChromiumWebBrowser chromium)
        {
            this._chromium = chromium;
            this._manager = manager;
            this._browser = null;
            this.Config();
        }

        public void SetStateManaager(BrowserBarStateManager manager, HtmlChromiumBrowser browser)
        {
            this._chromium = null;
            this._browser = browser;
            this._manager = manager;
            this.Config();
        }

        /// <summary>
        /// Selects the toolbar button and color swatch that match the saved mode. Any mode other
        /// than Marking, including Erasing, is saved back as Inking. With no manager it does
        /// nothing.
        /// </summary>
        private void Config()
        {
            if (this._manager == null)
                return;

            switch (this._manager.PenMode)
            {
                case BrowserPenMode.Marking:
                    this.HighlightersButton.IsSelected = true;
                    this.PenColorSelector.ConfigPenColor(this._manager.MarkingColor);
                    break;

                default:
                    this._manager.SavePenMode(BrowserPenMode.Inking);
                    this.PenButton.IsSelected = true;
                    this.PenColorSelector.ConfigPenColor(this._manager.InkingColor);
                    break;
            }
            // Sends the state to the page as well, but only once loading has been marked as
            // finished.
            this.ConfigQuestionHtmlWhiteboardState();
        }

        /// <summary>
        /// Marks the page as loaded and replays the manager state; before this call, the SetHand,
        /// SetPenMode, SetPenWidth and SetPenColor helpers all return early.
        /// </summary>
        public void SetLoadHtmlEnd(bool isEnd = true)
        {
            this._isLoadHtmlEnd = true;

            Config();
        }

        /// <summary>
        /// Does not check _manager for null; it relies on Config, its only caller here, having
        /// returned early when there is no manager.
        /// </summary>
        private void ConfigQuestionHtmlWhiteboardState()
        {
            if (!this._isLoadHtmlEnd)
                return;

            switch (this._manager.PenMode)
            {
                case BrowserPenMode.Marking:
                    this.SetPenMode("Marking");

                    // The stored PenSize is used as an index, so MarkingWeights must hold one
                    // entry per PenSize value.
                    var penWidth = (int)SiteConst.MarkingWeights[(int)this._manager.MarkingSize];
                    this.SetPenWidth(penWidth);
                    this.SetPenColor(this._manager.MarkingColor);
                    break;

                default:
                    this.SetPenMode("Inking");
                    var inkWidth = (int)SiteConst.InkingWeights[(int)this._manager.InkingSize];
                    this.SetPenWidth(inkWidth);
                    this.SetPenColor(this._manager.InkingColor);
                    break;
            }
        }

        /// <summary>
        /// Restores the toolbar and page to the manager's saved mode, size and color.
        /// </summary>
        public void Reset()
        {
            this.Config();
        }

        #endregion

        #region Event Handle

        /// <summary>
        /// Switches to the eraser with its stored width; no color is sent, so the color selector
        /// keeps its last swatch.
        /// </summary>
        private void OnSelectErase(object sender, RoutedEventArgs e)
        {
            if (this._manager == null)
                return;

            // A true IsSelected is treated as a click on the tool that is already active, and that
            // click changes nothing.
            if (((SelectRadioButton)sender).IsSelected)
                return;

            this._manager.SavePenMode(BrowserPenMode.Erasing);
            this.SetPenMode("Erasing");

            
            var penWidth = (int)SiteConst.ErasingWeights[(int) this._manager.EraserSize];
            this.SetPenWidth(penWidth);
        }

        /// <summary>
        /// Enables hand mode on the page without changing the manager's pen mode; the next
        /// SetPenMode call turns hand mode back off.
        /// </summary>
        private void OnHand(object sender,RoutedEventArgs e)
        {
            if (this._manager == null)
                return;

            this.SetHand(true);
        }

        /// <summary>
        /// A second click on the active pen opens the size popup under that button with the current
        /// inking size. A first click switches to Inking and sends the stored width and color.
        /// </summary>
        private void OnSelectPen(object sender, RoutedEventArgs e)
        {
            if (this._manager == null)
                return;

            if (((SelectRadioButton)sender).IsSelected)
            {
                this.PenSizeSelectPop().PlacementTarget = (UIElement)sender;
                var currentSize = this._manager.InkingSize;
                this.PenSizeSelectPop().Show(currentSize);
            }
            else
            {
                this._manager.SavePenMode(BrowserPenMode.Inking);
                this.SetPenMode("Inking");


                var penWidth = (int)SiteConst.InkingWeights[(int)this._manager.InkingSize];
                this.SetPenWidth(penWidth);

                this.SetPenColor(this._manager.InkingColor);
                // Keeps the color selector's checked swatch in line with the inking color that was
                // just sent.
                this.PenColorSelector.ConfigPenColor(this._manager.InkingColor);
            }
        }

        private void OnSelectHighlighters(object sender, RoutedEventArgs e)
        {
            if (this._manager == null)
                return;

            if (((SelectRadioButton)sender).IsSelected)
            {
                this.PenSizeSelectPop().PlacementTarget = (UIElement) sender;
                var currentSize = this._manager.MarkingSize;
                this.PenSizeSelectPop().Show(currentSize);
            }
            else
            {
                this._manager.SavePenMode(BrowserPenMode.Marking);
                this.SetPenMode("Marking");

                var penWidth = (int)SiteConst.MarkingWeights[(int)this._manager.MarkingSize];
                this.SetPenWidth(penWidth);

                this.SetPenColor(this._manager.MarkingColor);
                this.PenColorSelector.ConfigPenColor(this._manager.MarkingColor);
            }
        }

        /// <summary>
        /// Passes straight through to the color selector, which hides its colored swatches in
        /// answer mode.
        /// </summary>
        public bool IsAnswerMode
        {
            get
            {
                return this.PenColorSelector.IsAnswerMode;
            }
            set
            {
                this.PenColorSelector.IsAnswerMode = value;
            }
        }


        #endregion

        #region PopWindowFunc

        /// <summary>
        /// Creates one popup on first use and caches it, so PenSizeChanged is subscribed only once.
        /// PlacementTarget starts at PenButton and is changed to the clicked button before each
        /// Show.
        /// </summary>
        private PenSizeSelectPop PenSizeSelectPop()
        {
            if (this._penSizeSelectPop != null)
                return this._penSizeSelectPop;
            this._penSizeSelectPop = new PenSizeSelectPop
            {
                StaysOpen = false,
                PlacementTarget = PenButton
            };
            this._penSizeSelectPop.PenSizeChanged += this._penSizeSelectPop_PenChanged;
            return this._penSizeSelectPop;
        }

        /// <summary>
        /// Stores the chosen size in the slot of the current mode and sends that mode's width. For
        /// example, in Marking mode size s is saved as MarkingSize and MarkingWeights[(int)s] is
        /// sent. Modes without a case are ignored.
        /// </summary>
        void _penSizeSelectPop_PenChanged(PenSize size)
        {
            switch (this._manager.PenMode)
            {
                case BrowserPenMode.Erasing:
                    this._manager.SaveEraserSize(size);
                    var erWidth = (int)SiteConst.ErasingWeights[(int) size];
                    this.SetPenWidth(erWidth);
                    break;

                case BrowserPenMode.Inking:
                    this._manager.SaveInkingSize(size);
                    var inWidth = (int)SiteConst.InkingWeights[(int)size];
                    this.SetPenWidth(inWidth);
                    break;

                case BrowserPenMode.Marking:
                    this._manager.SaveMarkingSize(size);
                    var mkWidth = (int)SiteConst.MarkingWeights[(int)size];
                    this.SetPenWidth(mkWidth);
                    break;
            }
        }

        /// <summary>
        /// In Marking mode, a color replaces the marking color and keeps the highlighter. In any
        /// other mode, including Erasing, it switches to Inking and stores the color as the inking
        /// color.
        /// </summary>
        private void PenColorSelector_OnSelectColor(DradarelPenColor color)
        {
            var mode = this._manager.PenMode;
            switch (mode)
            {
                case BrowserPenMode.Marking:
                    this.HighlightersButton.IsSelected = true;

                    this._manager.SaveMarkingColor(color);

                    var mkWidth = (int)SiteConst.MarkingWeights[(int)this._manager.MarkingSize];
                    this.SetPenWidth(mkWidth);
                    this.SetPenColor(color);
                    break;
                    
                default:
                    this.PenButton.IsSelected = true;

                    this._manager.SaveInkingColor(color);
                    this._manager.SavePenMode(BrowserPenMode.Inking);
                    this.SetPenMode("Inking");

                    var inWidth = (int)SiteConst.InkingWeights[(int)this._manager.InkingSize];
                    this.SetPenWidth(inWidth);
                    this.SetPenColor(color);
                    break;
            }
        }

        #endregion

        #region JS Func

        /// <summary>
        /// Sends the call to whichever of the two browsers is set; the other one is null and is
        /// skipped by ?. .
        /// </summary>
        private void SetHand(bool mode)
        {
            if (!this._isLoadHtmlEnd)
                return;

            var chromium = this._chromium;
            chromium?.SetHand(mode);

            var browser = this._browser;
            browser?.SetHand(mode);
        }

        private void SetPenMode(string modeName)
        {
            if (!this._isLoadHtmlEnd)
                return;

            var chromium = this._chromium;
            // Hand mode is switched off before the mode is set, so that choosing a tool brings
            // back drawing.
            chromium?.SetHand(false);
            chromium?.SetPenMode(modeName);

            var browser = this._browser;
            browser?.SetHand(false);
            browser?.SetPenMode(modeName);
        }

        private void SetPenWidth(int width)
        {
            if (!this._isLoadHtmlEnd)
                return;

            var chromium = this._chromium;
            chromium?.SetPenWidth(width);

            var browser = this._browser;
            browser?.SetPenWidth(width);
        }

        private void SetPenColor(DradarelPenColor penColor)
        {
            if (!this._isLoadHtmlEnd)
                return;

            // PenColors is indexed by the enum value, and its r, g and b are packed into a
            // 0xRRGGBB integer. For example r=255, g=128, b=0 gives 16711680 + 32768 + 0 =
            // 16744448 (0xFF8000).
            var colorO = SiteConst.PenColors[(int)penColor];
            var color = colorO.r << 16 | colorO.g << 8 | colorO.b;

            var chromium = this._chromium;
            chromium?.SetPenColor(color);

            var browser = this._browser;
            browser?.SetPenColor(color);
        }

        

        #endregion
    }
}
