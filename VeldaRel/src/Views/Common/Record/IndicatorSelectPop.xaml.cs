/*
 * A popup for choosing the pointer mode (indicator, laser or aperture) and the laser pen size. The
 * current mode and size live in two fields. The Config methods copy those fields onto the toggle
 * buttons, and each click updates the fields, raises IndicatorChanged with both values, then hides
 * the popup. Call ConfigIndicatorMode before ConfigLaserSize, because the size buttons are only
 * checked when the stored mode is already Laser.
 */
using System.Windows;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Component.Control;

namespace VeldaRel.Views.Common.Record
{
    public partial class IndicatorSelectPop : PopUserControl
    {
        /// <summary>
        /// Stays Indicator until ConfigIndicatorMode runs or a mode or size button is clicked.
        /// </summary>
        private IndicatorMode _indicatorMode = IndicatorMode.Indicator;
        public IndicatorMode IndicatorMode
        {
            get { return _indicatorMode; }
        }

        /// <summary>
        /// The size is kept even while another mode is active, so OnClickLaser can check the last
        /// chosen size again.
        /// </summary>
        private PenSize _penSize = PenSize.Small;

        public PenSize PenSize
        {
            get { return _penSize; }
        }

        public IndicatorSelectPop()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A mode outside the three cases checks no button, but it is still stored.
        /// </summary>
        public void ConfigIndicatorMode(IndicatorMode mode)
        {
            switch (mode)
            {
                case IndicatorMode.Indicator:
                    IndicatorButton.IsChecked = true;
                    break;
                case IndicatorMode.Laser:
                    LaserButton.IsChecked = true;
                    break;
                case IndicatorMode.Aperture:
                    ApertureButton.IsChecked = true;
                    break;
            }

            _indicatorMode = mode;
        }

        /// <summary>
        /// The size is always stored, but its button is only checked in Laser mode; in other modes
        /// the size buttons stay as they are.
        /// </summary>
        public void ConfigLaserSize(PenSize size)
        {
            if (_indicatorMode == IndicatorMode.Laser)
            {
                SetLaserSizeChecked(size);
            }

            _penSize = size;
        }

        private void SetLaserSizeChecked(PenSize size)
        {
            switch (size)
            {
                case PenSize.Small:
                    SmallPenButton.IsChecked = true;
                    break;
                case PenSize.Medium:
                    MediumPenButton.IsChecked = true;
                    break;
                case PenSize.Large:
                    LargePenButton.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Unchecks the size buttons so no size looks selected in a non-laser mode; _penSize itself
        /// is left unchanged.
        /// </summary>
        private void ClearLaserSize()
        {
            SmallPenButton.IsChecked = false;
            MediumPenButton.IsChecked = false;
            LargePenButton.IsChecked = false;
        }

        public event IndicatorChangedEventHandle IndicatorChanged;

        /// <summary>
        /// Copying the delegate to a local first means a handler removed after the null check can't
        /// cause a null call.
        /// </summary>
        protected virtual void OnIndicatorChanged(IndicatorMode mode, PenSize size)
        {
            IndicatorChangedEventHandle handle = IndicatorChanged;
            if (handle != null) handle(mode, size);
        }

        private void OnClickIndicator(object sender, RoutedEventArgs e)
        {
            _indicatorMode = IndicatorMode.Indicator;
            ClearLaserSize();
            // The stored PenSize is passed even for non-laser modes, so handlers always receive
            // the last laser size.
            OnIndicatorChanged(IndicatorMode, PenSize);
            Hide();
        }

        private void OnClickAperture(object sender, RoutedEventArgs e)
        {
            _indicatorMode = IndicatorMode.Aperture;
            ClearLaserSize();
            OnIndicatorChanged(IndicatorMode, PenSize);
            Hide();
        }

        private void OnClickLaser(object sender, RoutedEventArgs e)
        {
            _indicatorMode = IndicatorMode.Laser;
            // Restores the check mark on the size last used, for example Medium if
            // OnSelectMediumPen ran earlier.
            SetLaserSizeChecked(_penSize);
            OnIndicatorChanged(IndicatorMode, PenSize);
            Hide();
        }

        private void OnSelectSmallPen(object sender, RoutedEventArgs e)
        {
            // Picking a size implies laser mode, so the mode field and LaserButton are both
            // switched to laser before the event fires.
            _indicatorMode = IndicatorMode.Laser;
            _penSize = PenSize.Small;
            LaserButton.IsChecked = true;
            SetLaserSizeChecked(_penSize);
            OnIndicatorChanged(IndicatorMode, PenSize);
            Hide();
        }

        private void OnSelectMediumPen(object sender, RoutedEventArgs e)
        {
            _indicatorMode = IndicatorMode.Laser;
            _penSize = PenSize.Medium;
            LaserButton.IsChecked = true;
            SetLaserSizeChecked(_penSize);
            OnIndicatorChanged(IndicatorMode, PenSize);
            Hide();
        }

        private void OnSelectLargePen(object sender, RoutedEventArgs e)
        {
            _indicatorMode = IndicatorMode.Laser;
            _penSize = PenSize.Large;
            LaserButton.IsChecked = true;
            SetLaserSizeChecked(_penSize);
            OnIndicatorChanged(IndicatorMode, PenSize);
            Hide();
        }
    }
}
