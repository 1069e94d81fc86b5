/*
 * Runs a fixed four-step image guide that the user pages through with previous and next buttons,
 * then leaves for the login page. Both the final next click and skip go through NavigateLoginPage,
 * which saves the SkipGuide flag that StartupPage reads to decide whether to show this guide
 * again. _index is the shared cursor: each handler changes it, then CheckIndexValidity updates the
 * button states and GoGuideImage shows the matching image. Images load on first view and are
 * cached per index.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using VeldaRel.Common;
using VeldaRel.Pages.Login;

namespace VeldaRel.Pages.Guide
{
    public partial class GuidePage
    {
        /// <summary>
        /// WPF can raise Loaded more than once, for example when the page is re-attached to the
        /// tree, so this flag makes Open run only for the first one.
        /// </summary>
        private bool _loaded;
        private int _index = 0;

        private const int GuideCount = 4;
        /// <summary>
        /// Per-index cache filled on demand by GetGuideImage, so each image file is read at most
        /// once per page instance.
        /// </summary>
        private readonly BitmapImage[] _guideImages = new BitmapImage[GuideCount];
        public GuidePage()
        {
            InitializeComponent();

        }

        private void GuidePage_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                _loaded = true;

                Open();
            }
        }

        private void Open()
        {
            // Always restarts at the first image, which disables Prev and sets the normal next
            // caption.
            _index = 0;
            CheckIndexValidity(_index);
            GoGuideImage(_index);
        }

        private void OnGoPrev(object sender, RoutedEventArgs e)
        {
            _index--;
            CheckIndexValidity(_index);
            GoGuideImage(_index);
        }

        private void OnGoNext(object sender, RoutedEventArgs e)
        {
            // The last page is recognised by comparing against the exact caption
            // CheckIndexValidity sets, so the two strings must stay identical.
            if (NextButton.Content.ToString() == "进入")
            {
                NavigateLoginPage();
            }
            else
            {
                _index++;
                CheckIndexValidity(_index);
                GoGuideImage(_index);
            }
        }

        private void OnSkip(object sender, RoutedEventArgs e)
        {
            NavigateLoginPage();
        }

        private void NavigateLoginPage()
        {
            // Persisting SkipGuide makes StartupPage go straight to LoginPage on later launches.
            App.UserConfigInfos().SkipGuide = true;
            App.UserConfigInfos().SaveSkipGuideInfo();

            App.ViewContainer().Replace(new LoginPage());
        }

        private void GoGuideImage(int index)
        {
            if (index < 0 || index > GuideCount) return;

            GuideImage.Source = GetGuideImage(index);
        }

        private BitmapImage GetGuideImage(int index)
        {
            switch (index)
            {
                case 0:
                    if (_guideImages[0] == null)
                    {
                        _guideImages[0] = BitmapLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\ui\\startguide_pad_1.png",
                                                                        UriKind.Absolute);
                    }
                    return _guideImages[0];
                case 1:
                    if (_guideImages[1] == null)
                    {
                        _guideImages[1] = BitmapLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\ui\\startguide_pad_2.png",
                                                                        UriKind.Absolute);
                    }
                    return _guideImages[1];
                case 2:
                    if (_guideImages[2] == null)
                    {
                        _guideImages[2] = BitmapLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\ui\\startguide_pad_3.png",
                                                                        UriKind.Absolute);
                    }
                    return _guideImages[2];
                case 3:
                    if (_guideImages[3] == null)
                    {
                        _guideImages[3] = BitmapLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\ui\\startguide_pad_4.png",
                                                                        UriKind.Absolute);
                    }
                    return _guideImages[3];
                default:
                    return null;
            }
        }

        private void CheckIndexValidity(int index)
        {
            // Prev is disabled on the first image, so _index cannot go below 0 through the
            // buttons.
            PrevButton.IsEnabled = index > 0;

            // With GuideCount 4, index 3 is the last image. Its next button then carries the
            // caption that OnGoNext treats as go to login.
            if (index >= GuideCount - 1)
            {
                NextButton.Content = "进入";
            }
            else
            {
                NextButton.Content = "下一步";
            }
        }

        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops it from bubbling, so ancestor scroll viewers do
            // not scroll when a child takes focus.
            e.Handled = true;
        }
    }
}
