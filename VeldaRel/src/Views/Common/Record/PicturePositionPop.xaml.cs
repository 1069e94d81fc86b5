/*
 * Popup offering three picture placement choices. Each button hides the popup first and then
 * raises UpdatePicturePosition with one DradarelFixedPos value, so subscribers act after the popup
 * is gone.
 */
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Component.Control;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// PicturePositionPop.xaml 的交互逻辑
    /// </summary>
    public partial class PicturePositionPop
    {
        public PicturePositionPop()
        {
            InitializeComponent();
        }

        #region 事件
        public event UpdatePicturePositionEventHandle UpdatePicturePosition;
        protected virtual void OnUpdatePicturePosition(DradarelFixedPos pos)
        {
            // Nothing is raised when no handler is subscribed; the check and the call use the same
            // local copy of the delegate.
            var handle = this.UpdatePicturePosition;
            if (handle != null)
            {
                handle(pos);
            }
        }
        #endregion

        private void OnKeepAspectRatio(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
            // The aspect-ratio button maps to the placement that keeps the ratio, fits the full
            // screen and centers the picture.
            OnUpdatePicturePosition(DradarelFixedPos.DradarelFixedPosKeepAspectRatioAndFitFullScreenAndCenter);
        }
        private void OnOriginSize(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
            OnUpdatePicturePosition(DradarelFixedPos.DradarelFixedPosOriginSizeAndCenter);
        }

        private void OnFitFullScreen(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
            OnUpdatePicturePosition(DradarelFixedPos.DradarelFixedPosFitFullScreen);
        }
    }
}
