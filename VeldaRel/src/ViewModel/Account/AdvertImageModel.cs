using System.Windows.Media;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Account
{
    /// <summary>
    /// 推广图片界面绑定的数据：当前显示的图片。
    /// </summary>
    public class AdvertImageModel : BindableBase
    {
        private ImageSource _image;

        public ImageSource Image
        {
            get { return _image; }
            // Bound views update through SetProperty's change notification.
            set { SetProperty(ref _image, value); }
        }
    }
}
