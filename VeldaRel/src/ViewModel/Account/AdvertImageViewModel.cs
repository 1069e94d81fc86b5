using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Utils.Advert;

namespace VeldaRel.ViewModel.Account
{
    /// <summary>
    /// 登录后的推广图片轮播：每张显示 ImageDuration 毫秒，最后一张之后结束（EndGuide）。
    /// </summary>
    public class AdvertImageViewModel
    {
        /// <summary>
        /// Each image stays for 3000 ms, that is 3 seconds, unless it fails to load.
        /// </summary>
        private const int ImageDuration = 3000;

        private UserAdvert _advert;
        private int _advertIndex;
        private DelayTimer _delayTimer;

        public AdvertImageModel Model { get; } = new AdvertImageModel();

        /// <summary>
        /// 正在轮播推广图片。
        /// </summary>
        public bool HadAdvert { get; private set; }

        public event EndGuideEventHandle EndGuide;

        protected virtual void OnEndGuide()
        {
            EndGuide?.Invoke();
        }

        /// <summary>
        /// 空的推广图片立即结束；否则从第一张开始轮播。
        /// </summary>
        public void SetAdvert(UserAdvert advert)
        {
            _advert = advert;

            // A null or empty advert raises EndGuide at once and never creates the timer.
            if (_advert == null || _advert.Items.Count == 0)
            {
                HadAdvert = false;
                OnEndGuide();
                return;
            }

            _advertIndex = 0;
            HadAdvert = true;

            // The timer is created and subscribed only once, so repeated SetAdvert calls reuse it
            // without adding a second TimerTick handler.
            if (_delayTimer == null)
            {
                _delayTimer = new DelayTimer(ImageDuration);
                _delayTimer.TimerTick += _delayTimer_TimerTick;
            }

            SetAdvertImage(_advertIndex);
        }

        /// <summary>
        /// Returns true only after the last image's tick, once EndGuide has been raised. Otherwise
        /// it shows the next image and returns false.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            // With 3 items, ticks at index 0 and 1 advance, and the tick at index 2 ends the
            // carousel.
            if (_advertIndex >= _advert.Items.Count - 1)
            {
                HadAdvert = false;
                OnEndGuide();
                return true;
            }

            _advertIndex++;
            SetAdvertImage(_advertIndex);
            return false;
        }

        /// <summary>
        /// 加载失败的图片不显示，立即跳到下一张。
        /// </summary>
        private void SetAdvertImage(int index)
        {
            var image = BitmapImageLoader.Create(SitePathConst.AdvertImagePath + _advert.Items[index]);
            if (image == null)
            {
                // Interval 0 makes the next tick come without waiting. Model.Image keeps the
                // previous picture.
                _delayTimer.SetInterval(0);
            }
            else
            {
                Model.Image = image;
                _delayTimer.SetInterval(ImageDuration);
            }

            // Started after SetInterval so the interval just chosen applies to this image.
            _delayTimer.Start();
        }

        public void Close()
        {
            // Close stops the timer without raising EndGuide and keeps _advert.
            _advertIndex = 0;
            HadAdvert = false;
            _delayTimer?.Stop();
        }
    }
}
