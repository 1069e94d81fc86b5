/*
 * Popup offering three ways to place a picture: keep its aspect ratio and fit the screen centred,
 * keep its original size centred, or stretch it to fill the screen. Each button calls Hide first
 * and then raises UpdatePicturePosition with the matching DradarelFixedPos value.
 */
using System.Windows;
using System.Windows.Controls;


using VeldaRel.Bridger;


namespace VeldaRel.Pages.RecordPlay
{
    /// <summary>
    /// PicturePositionPop.xaml 的交互逻辑
    /// </summary>
    public partial class PicturePositionPop : Control.PopUserControl
    {
        public PicturePositionPop()
        {
            InitializeComponent();
        }


        #region Event 

        public event UpdatePicturePositionEventHandle UpdatePicturePosition;


        /// <summary>
        /// Raises the event through a local copy of the delegate; when no handler is attached
        /// nothing happens.
        /// </summary>
        protected virtual void OnUpdatePicturePosition(DradarelFixedPos pos)
        {
            var handle = UpdatePicturePosition;
            if (handle != null) handle(pos);
        }

        #endregion // end Event


        /// <summary>
        /// Hide runs before the event here, the reverse of the order used by the pen popup's size
        /// buttons.
        /// </summary>
        private void OnKeepAspectRatio(object sender, RoutedEventArgs e)
        {
            Hide();
            OnUpdatePicturePosition(DradarelFixedPos.DradarelFixedPosKeepAspectRatioAndFitFullScreenAndCenter);
        }

        private void OnOriginSize(object sender, RoutedEventArgs e)
        {
            Hide();
            OnUpdatePicturePosition(DradarelFixedPos.DradarelFixedPosOriginSizeAndCenter);
        }

        private void OnFitFullScreen(object sender, RoutedEventArgs e)
        {
            Hide();
            OnUpdatePicturePosition(DradarelFixedPos.DradarelFixedPosFitFullScreen);
        }


    }
}
