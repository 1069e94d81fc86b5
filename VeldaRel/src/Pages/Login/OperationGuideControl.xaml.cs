/*
 * Code-behind for a control that shows either a four-page operation guide or a timed run of advert
 * images in the same GuideImage element. In guide mode, the buttons move _index;
 * CheckIndexValidity then sets the button state and GoGuideImage shows the page. On the last page,
 * Next becomes an enter button. Entering or skipping saves SkipGuide, hides the control and raises
 * EndGuide(true). SetAdvert hides the buttons and shows each advert item in turn, with the
 * DelayTimer interval set from that item's Duration. After the last item it raises
 * EndGuide(false), and Close stops the timer.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using VeldaRel.Advert;
using VeldaRel.Common;
using VeldaRel.Log;


namespace VeldaRel.Pages.Login
{
    public partial class OperationGuideControl
    {
        /// <summary>
        /// 4张操作指引图片
        /// </summary>
        private readonly BitmapImage[] _guideImages = new[]
                                                      {
                                                          BitmapLoader.Create(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\ui\\startguide_pad_1.jpg", UriKind.Absolute),
                                                          BitmapLoader.Create(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\ui\\startguide_pad_2.jpg", UriKind.Absolute),
                                                          BitmapLoader.Create(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\ui\\startguide_pad_3.jpg", UriKind.Absolute),
                                                          BitmapLoader.Create(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\ui\\startguide_pad_4.jpg", UriKind.Absolute)
                                                          
                                                      };


        #region "private  fields"       //数据字段

        private const int GuideCount = 4;
        //操作指引集合的个数

        private int _index;
        //当前指引图片的索引


        #endregion



        public OperationGuideControl()
        {
            InitializeComponent();

            // _index starts at 0, so the first call disables Prev, labels Next "下一步" and shows the
            // first guide image.
            CheckIndexValidity(_index);

            GoGuideImage(_index);
        }

        private void OnGoPrev(object sender, RoutedEventArgs e)
        {
            // No lower bound is checked here; Prev is disabled at index 0 by CheckIndexValidity,
            // which keeps this click from being reachable there.
            _index--;
            CheckIndexValidity(_index);
            GoGuideImage(_index);
        }

        private void OnGoNext(object sender, RoutedEventArgs e)
        {
            // The button label acts as state: it is "进入" only after CheckIndexValidity reached the
            // last page, and this literal must match the one set there.
            if (NextButton.Content.ToString() == "进入")
            {
                NavigateLoginPage();
                return;
            }

            _index++;
            CheckIndexValidity(_index);
            GoGuideImage(_index);
        }

        private void OnSkip(object sender, RoutedEventArgs e)
        {
            NavigateLoginPage();
        }

        private void NavigateLoginPage()
        {
            //用户配置中的是否跳过操作指引标志设为 true
            App.UserConfigInfos().SkipGuide = true;
            // The flag is saved right after being set, and the control is collapsed before
            // EndGuide fires, so subscribers see it already hidden.
            App.UserConfigInfos().SaveConfigInfo();
            Visibility = Visibility.Collapsed;
            OnEndGuide(true);
        }
        #region 定义及激发事件

        //激发结束操作指引标志
        public event EndGuideEventHandle EndGuide;

        //激发操作指引事件
        protected virtual void OnEndGuide(bool guide)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // instance if a subscriber detaches in between.
            var handler = EndGuide;
            if (handler != null)
                handler(guide);
        }

        #endregion


        private void GoGuideImage(int index)
        {
            if (index < 0 || index > _guideImages.Count())
            {
                return;
            }

            GuideImage.Source = _guideImages[index];
        }

        private void CheckIndexValidity(int index)
        {
            PrevButton.IsEnabled = index > 0;

            // Index 3 is the last of the four pages: stepping from 2 to 3 turns Next into "进入",
            // and the next click leaves the guide.
            if (index >= 3)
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
            // Marking the request handled stops it from bubbling to an enclosing scroll container
            // that would scroll the grid into view.
            e.Handled = true;
        }

        //更新各广告组件布局
        private void UpdateLayout(int state)
        {
            // 0 shows the three navigation buttons and any other value hides them; SetAdvert
            // passes 1 to hide them while adverts run.
            if (state == 0)
            {
                PrevButton.Visibility = Visibility.Visible;
                NextButton.Visibility = Visibility.Visible;
                SkipButton.Visibility = Visibility.Visible;
            }
            else
            {
                PrevButton.Visibility = Visibility.Collapsed;
                NextButton.Visibility = Visibility.Collapsed;
                SkipButton.Visibility = Visibility.Collapsed;
            }
        }

        #region "Advert"

        private UserAdvert _advert;

        private DelayTimer _delayTimer;

        private int _advertIndex;

        public bool CanClose
        {
            get
            {
                return _canClose;
            }
        }

        /// <summary>
        /// True except while an advert sequence is running; SetAdvert clears it and the final timer
        /// tick sets it again.
        /// </summary>
        private bool _canClose = true;

        public void SetAdvert(UserAdvert advert)
        {
            _advert = advert;
            // Set before the early returns, so a null advert or one with no items leaves the
            // control closable, and the guide buttons are not hidden.
            _canClose = true;

            if (_advert == null)
            {
                if (_delayTimer != null)
                {
                    _delayTimer.Stop();
                }
                return;
            }

            if (_advert.Items.Count == 0)
            {
                return;
            }

            UpdateLayout(1);

            _advertIndex = 0;
            _canClose = false;

            // The timer is created and its tick handler attached only once, so repeated SetAdvert
            // calls reuse it without adding another subscription.
            if (_delayTimer == null)
            {
                _delayTimer = new DelayTimer(1000);
                _delayTimer.TimerTick += _delayTimer_TimerTick;
            }
            
            // Stopped here so that SetAdvertImage restarts it from the first item with that item's
            // interval.
            _delayTimer.Stop();

            SetAdvertImage(_advertIndex);
        }

        private bool _delayTimer_TimerTick()
        {
            // With 3 items, ticks advance the index from 0 to 1 and then from 1 to 2; the tick
            // after index 2 ends the sequence instead of advancing.
            if (_advertIndex >= _advert.Items.Count - 1)
            {
                _canClose = true;
                // false tells EndGuide subscribers that the advert run ended, as opposed to true
                // for leaving the guide.
                OnEndGuide(false);
                return true;
            }

            _advertIndex++;
            SetAdvertImage(_advertIndex);
            return false;
        }

        private void SetAdvertImage(int index)
        {
            try
            {
                var advertInfo = _advert.Items[index];
                var fileName = UrlDecoder.UrlToImageName(advertInfo.UriFile);
                var imagePath = Path.Combine(SiteConst.AdvertImagePath, fileName);
                var image = BitmapLoader.Create(imagePath, UriKind.Absolute);
                // If the image does not load, the previous picture stays on screen and the
                // interval is set to 0 instead of the item's Duration.
                if (image == null)
                {
                    _delayTimer.SetInterval(0);
                }
                else
                {
                    GuideImage.Source = image;
                    _delayTimer.SetInterval(advertInfo.Duration * 1000);
                }

                _delayTimer.Start();
                // Made visible on every advert shown, even if Close or NavigateLoginPage collapsed
                // the control earlier.
                Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown; if one happens before Start, the timer
                // stays stopped for this item.
                LogHelper.WriteException(ex);
            }
        }

        public void Close()
        {
            // Close resets only the advert position and visibility; _canClose and the button
            // layout keep their current values.
            _advertIndex = 0;
            // _delayTimer exists only after a SetAdvert call with items.
            if (_delayTimer != null)
            {
                _delayTimer.Stop();
            }
            Visibility = Visibility.Collapsed;
        }
        #endregion
    }
}
