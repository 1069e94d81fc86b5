/*
 * Lets the user pick a pointer mode (Indicator, Laser or Aperture) and a laser pen size, holding
 * both in two fields. The Config methods set the buttons to match a mode and size chosen
 * elsewhere, and they raise no event. Each click handler updates the fields and the buttons,
 * raises IndicatorChanged with both values, then calls Hide. The pen size is kept even while
 * another mode is active, so choosing Laser again brings back the last size.
 */
using VeldaRel.Control;
using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.Controls;

namespace VeldaRel.Pages.RecordPlay {
    public partial class IndicatorSelectPop : PopUserControl {
        /// <summary>
        /// Current mode. It starts as Indicator and is overwritten by ConfigIndicatorMode or by any
        /// click handler.
        /// </summary>
        private IndicatorMode _indicatorMode = IndicatorMode.Indicator;

        /// <summary>
        /// Last laser size, kept across mode changes. For example, choosing Large, then Aperture,
        /// then Laser checks the Large button again.
        /// </summary>
        private PenSize _penSize = PenSize.Small;

        public IndicatorSelectPop() {
            InitializeComponent();
        }

        /// <summary>
        /// Checks the button for a mode chosen elsewhere without raising IndicatorChanged. A value
        /// outside the three cases checks no button but is still stored.
        /// </summary>
        public void ConfigIndicatorMode(IndicatorMode mode) {
            switch (mode) {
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
        /// Size buttons are checked only while in Laser mode, so ConfigIndicatorMode must run first
        /// for them to show; in any other mode the size is only remembered.
        /// </summary>
        public void ConfigLaserSize(PenSize size) {
            if (_indicatorMode == IndicatorMode.Laser) {
                SetLaserSizeChecked(size);
            }
            _penSize = size;
        }

        private void SetLaserSizeChecked(PenSize size) {
            switch (size) {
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

        public IndicatorMode IndicatorMode {
            get { return _indicatorMode; }
        }

        public PenSize PenSize {
            get { return _penSize; }
        }

        /// <summary>
        /// Unchecks all size buttons so that no size is shown while a non-laser mode is active.
        /// </summary>
        private void ClearLaserSize() {
            SmallPenButton.IsChecked = false;
            MediumPenButton.IsChecked = false;
            LargePenButton.IsChecked = false;
        }

        /// <summary>
        /// The stored pen size is left as it is, and the event still carries it even though the
        /// mode is not Laser.
        /// </summary>
        private void OnClickIndicator(object sender, RoutedEventArgs e) {
            _indicatorMode = IndicatorMode.Indicator;
            ClearLaserSize();
            OnIndicatorChanged(this.IndicatorMode, this.PenSize);

            Hide();
        }

        private void OnClickAperture(object sender, RoutedEventArgs e) {
            _indicatorMode = IndicatorMode.Aperture;
            ClearLaserSize();
            OnIndicatorChanged(this.IndicatorMode, this.PenSize);

            Hide();
        }

        private void OnClickLaser(object sender, RoutedEventArgs e) {
            _indicatorMode = IndicatorMode.Laser;
            SetLaserSizeChecked(_penSize);
            OnIndicatorChanged(this.IndicatorMode, this.PenSize);

            Hide();
        }

        /// <summary>
        /// Picking a size implies Laser mode, so the mode and LaserButton are set as well.
        /// </summary>
        private void OnSelectSmallPen(object sender, RoutedEventArgs e) {
            _indicatorMode = IndicatorMode.Laser;
            _penSize = PenSize.Small;
            LaserButton.IsChecked = true;
            SetLaserSizeChecked(_penSize);
            OnIndicatorChanged(this.IndicatorMode, this.PenSize);
            Hide();
        }

        private void OnSelectMediumPen(object sender, RoutedEventArgs e) {
            _indicatorMode = IndicatorMode.Laser;
            _penSize = PenSize.Medium;
            LaserButton.IsChecked = true;
            SetLaserSizeChecked(_penSize);
            OnIndicatorChanged(this.IndicatorMode, this.PenSize);
            Hide();
        }

        private void OnSelectLargePen(object sender, RoutedEventArgs e) {
            _indicatorMode = IndicatorMode.Laser;
            _penSize = PenSize.Large;
            LaserButton.IsChecked = true;
            SetLaserSizeChecked(_penSize);
            OnIndicatorChanged(this.IndicatorMode, this.PenSize);
            Hide();
        }

        public event IndicatorChangedEventHandle IndicatorChanged;
        /// <summary>
        /// Raises the event with the given values and does nothing when there are no subscribers.
        /// </summary>
        protected virtual void OnIndicatorChanged(IndicatorMode mode, PenSize size) {
            if (IndicatorChanged != null)
                IndicatorChanged(mode, size);
        }
    }
}
