/*
 * Shows a list of advert images one at a time and raises EndGuide when the list runs out or is
 * empty. SetAdvert resets state and shows the first item, each DelayTimer tick advances the index,
 * and SetAdvertImage sets how long the timer waits before the next tick. CanClose is false while
 * items remain.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using VeldaRel.Advert;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Login
{
    public partial class AdvertisementControl
    {
        private UserAdvert _advert;
        private int _advertIndex;
        private bool _canClose = true;
        private DelayTimer _delayTimer;

        public AdvertisementControl()
        {
            InitializeComponent();
        }

        public event EndGuideEventHandle EndGuide;

        protected virtual void OnEndGuide()
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            var handle = EndGuide;
            if (handle != null) handle();
        }

        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        public bool CanClose
        {
            get { return _canClose; }
        }

        // _advert == null : 用户选择没有广告, 或者下载没有广告；
        public void SetAdvert(UserAdvert advert)
        {
            _advert = advert;
            _canClose = true;
            // Stops any sequence still running from an earlier call and resets the index before
            // the new advert is examined.
            Close();

            if (_advert == null)
            {
                OnEndGuide();
            }
            else if (_advert.Items.Count == 0)
            {
                OnEndGuide();
            }
            else
            {
                _advertIndex = 0;
                _canClose = false;
                // The timer is created and subscribed only once, so repeated SetAdvert calls never
                // attach the tick handler twice.
                if (_delayTimer == null)
                {
                    _delayTimer = new DelayTimer(1000);
                    _delayTimer.TimerTick += _delayTimer_TimerTick;
                }
                _delayTimer.Stop();
                SetAdvertImage(_advertIndex);
            }
        }

        private bool _delayTimer_TimerTick()
        {
            // The sequence ends on the tick after the last item is shown. With 3 items, the ticks
            // move the index 0→1→2, and the next tick finds 2 >= 2 and raises EndGuide.
            if (_advertIndex >= _advert.Items.Count - 1)
            {
                _canClose = true;
                Close();
                OnEndGuide();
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
                AdvertInfo info = _advert.Items[index];
                string str = UrlDecoder.UrlToImageName(info.UriFile);
                string imageFile = Path.Combine(SiteConst.AdvertImagePath, str);
                BitmapImage image = BitmapLoader.CreateNoPosition(imageFile, UriKind.Absolute);
                if (image == null)
                {
                    // An image that fails to load gets a zero interval, so the next tick moves
                    // past it without a wait.
                    _delayTimer.SetInterval(0);
                }
                else
                {
                    GuideImage.Source = image;
                    // Duration counts seconds and is multiplied by 1000 for the timer interval, so
                    // a Duration of 5 gives 5000.
                    _delayTimer.SetInterval(info.Duration * 1000);
                }
                _delayTimer.Start();
                this.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void Close()
        {
            _advertIndex = 0;
            if (_delayTimer != null) _delayTimer.Stop();
        }
    }
}
