/*
 * Shows a fixed sequence of four guide images with previous and next buttons, and ends by saving
 * the skip-guide flag and replacing itself with the login page. Loaded starts the sequence once at
 * index 0. Every move first updates the buttons through CheckIndexValidity and then displays the
 * image through GoGuideImage. The label of the next button doubles as state: once it carries the
 * last-page text, the next click leaves the guide instead of advancing. Images are loaded from the
 * application base directory on first use and cached per index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Views.Container;
using VeldaRel.Views.Login;

namespace VeldaRel.Views.Common.Guide
{
    /// <summary>
    /// 引导页。
    /// </summary>
    public partial class GuidePage
    {
        /// <summary>
        /// 是否开始引导。
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// 当前引导图片索引。
        /// </summary>
        private int _index;

        /// <summary>
        /// 引导图片数目。
        /// </summary>
        private const int GuideCount = 4;

        /// <summary>
        /// Paths relative to the application base directory, in guide order, so entry 0 is shown
        /// first.
        /// </summary>
        private readonly string[] _imageStrings = new[]
            {
                @"\Images\ui\startguide_pad_1.png",
                @"\Images\ui\startguide_pad_2.png",
                @"\Images\ui\startguide_pad_3.png",
                @"\Images\ui\startguide_pad_4.png",
            };

        /// <summary>
        /// 引导图片缓存。
        /// </summary>
        private readonly BitmapImage[] _guideImages = new BitmapImage[GuideCount];

        public GuidePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 引导页载入之后开始引导。
        /// </summary>
        private void GuidePage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once for a WPF element; the flag keeps the guide from
            // restarting at the first image.
            if (!this._loaded)
            {
                this._loaded = true;
                this.Open();
            }
        }

        /// <summary>
        /// 用第一张图片开始引导。
        /// </summary>
        private void Open()
        {
            this._index = 0;
            // Buttons are set before the image, so index 0 starts with previous disabled and next
            // labelled for advancing.
            this.CheckIndexValidity(this._index);
            this.GoGuideImage(this._index);
        }

        /// <summary>
        /// 引导到上一张图片。
        /// </summary>
        private void OnGoPrev(object sender, RoutedEventArgs e)
        {
            // No lower bound is checked here; it relies on the previous button being disabled at
            // index 0 by CheckIndexValidity.
            this._index--;
            this.CheckIndexValidity(this._index);
            this.GoGuideImage(this._index);
        }

        /// <summary>
        /// 引导到下一张图片。
        /// </summary>
        private void OnGoNext(object sender, RoutedEventArgs e)
        {
            // CheckIndexValidity sets this label only on the last image. With GuideCount 4, index
            // 3 sets it, so the click after the fourth image navigates away instead of
            // incrementing to 4.
            if (NextButton.Content.ToString() == @"进入")
            {
                NavigateLoginPage();
            }
            else
            {
                this._index++;
                this.CheckIndexValidity(this._index);
                this.GoGuideImage(this._index);
            }
        }

        /// <summary>
        /// 跳过引导。
        /// </summary>
        private void OnSkip(object sender, RoutedEventArgs e)
        {
            NavigateLoginPage();
        }

        /// <summary>
        /// 保存“跳过引导”为true，并进入登录页面。
        /// </summary>
        private void NavigateLoginPage()
        {
            // The flag is set and saved before navigating; StartupPage reads SkipGuide to choose
            // between this page and the login page.
            GuideConfig.Instance().SkipGuide = true;
            GuideConfig.Instance().SaveSkipGuideInfo();
            // Shared by the skip button and the final next click; the view manager swaps this page
            // for a new login page.
            ViewManager.Instance().Replace(new LoginPage());
        }

        private void GoGuideImage(int index)
        {
            // Indexes below 0 or above 4 return without touching the displayed image;
            // GetGuideImage applies its own bound against the table and GuideCount.
            if (index < 0 || index > 4) return;
            GuideImage.Source = GetGuideImage(index);
        }

        /// <summary>
        /// 获取引导图片。
        /// </summary>
        private BitmapImage GetGuideImage(int index)
        {
            // Both the path table and the cache hold GuideCount entries, so checking both bounds
            // keeps the array reads below in range; null is returned past them.
            if (index >= _imageStrings.Length || index >= GuideCount)
            {
                return null;
            }

            // The ?? assignment loads the file only while the slot is still null, so revisiting an
            // image reuses the same BitmapImage. The path is the base directory concatenated with
            // the table entry.
            var bitmapImage = 
                _guideImages[index] ?? (_guideImages[index] = VeldaRel.Common.BitmapConvert.BitmapImageLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + _imageStrings[index]));
            return bitmapImage;
        }

        /// <summary>
        /// 检查按钮有效性。
        /// </summary>
        private void CheckIndexValidity(int index)
        {
            PrevButton.IsEnabled = index > 0;
            // Index GuideCount - 1, which is 3, is the last image, so it gets the label that
            // OnGoNext treats as leaving the guide.
            if (index < GuideCount - 1)
            {
                NextButton.Content = "下一步";
            }
            else
            {
                NextButton.Content = "进入";
            }
        }

        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops it from bubbling, so bringing an element inside
            // the grid into view does not scroll an enclosing scroll viewer.
            e.Handled = true;
        }
    }
}
