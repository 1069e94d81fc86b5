/*
 * Popup for choosing a drawing pen's mode (chalk, pen, fluorescence) and size (small, medium,
 * large). The two choices are kept in fields and reported together through the PenChanged event.
 * The host pushes its current values in with ConfigPenMode and ConfigPenSize, which check the
 * matching button and store the value without raising the event. The button handlers change one
 * field and raise PenChanged with both values. Only the size handlers also hide the popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using VeldaRel.Bridger;
using Telerik.Windows.Controls;



namespace VeldaRel.Pages.RecordPlay
{
    /// <summary>
    /// PenSelectPop.xaml 的交互逻辑
    /// </summary>
    public partial class PenSelectPop : Control.PopUserControl
    {

        /// <summary>
        /// Defaults used until ConfigPenMode, ConfigPenSize or a button changes them; PenChanged
        /// always reports the mode and size together.
        /// </summary>
        private DradarelPenMode _penMode = DradarelPenMode.Pen;
        private PenSize _penSize = PenSize.Small;

        public PenSelectPop()
        {
            InitializeComponent();
        }

        #region Property

        /// <summary>
        /// Brings the buttons in line with a mode chosen elsewhere; a value outside the three cases
        /// checks no button but is still stored.
        /// </summary>
        public void ConfigPenMode(DradarelPenMode mode)
        {
            switch (mode)
            {
                case DradarelPenMode.Chalk:
                    ChalkButton.IsChecked = true;
                    break;

                case DradarelPenMode.Pen:
                    PenButton.IsChecked = true;
                    break;

                case DradarelPenMode.Fluorescence:
                    FluorescenceButton.IsChecked = true;
                    break;
            }
            _penMode = mode;
        }

        public DradarelPenMode PenMode
        {
            get { return _penMode; }
        }

        public PenSize PenSize
        {
            get { return _penSize; }
        }

        /// <summary>
        /// Same pattern as ConfigPenMode: checks the size button, then stores the size, with no
        /// PenChanged raised here.
        /// </summary>
        public void ConfigPenSize(PenSize size)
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
            _penSize = size;
        }


        #endregion // end Property

        #region Click Event 

        /// <summary>
        /// Mode clicks leave the popup open so a size can still be picked, and report the new mode
        /// with the size already held.
        /// </summary>
        private void OnSelectChalk(object sender, RoutedEventArgs e)
        {
            _penMode = DradarelPenMode.Chalk;

            OnPenChanged(PenMode, PenSize);
        }

        private void OnSelectPen(object sender, RoutedEventArgs e)
        {
            _penMode = DradarelPenMode.Pen;
            OnPenChanged(PenMode, PenSize);
        }

        private void OnSelectFluorescence(object sender, RoutedEventArgs e)
        {
            _penMode = DradarelPenMode.Fluorescence;
            OnPenChanged(PenMode, PenSize);
        }

        /// <summary>
        /// A size click raises PenChanged and then calls Hide, keeping whatever mode was last set.
        /// </summary>
        private void OnSelectSmallPen(object sender, RoutedEventArgs e)
        {
            _penSize = Pages.RecordPlay.PenSize.Small;
            OnPenChanged(PenMode, PenSize);
            Hide();

        }

        private void OnSelectMediumPen(object sender, RoutedEventArgs e)
        {
            _penSize = Pages.RecordPlay.PenSize.Medium;
            OnPenChanged(PenMode, PenSize);
            Hide();
        }

        private void OnSelectLargePen(object sender, RoutedEventArgs e)
        {
            _penSize = Pages.RecordPlay.PenSize.Large;
            OnPenChanged(PenMode, PenSize);
            Hide();
        }

        #endregion  // end Click Event

        #region Event
        public event PenChangedEventHandle PenChanged;
        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed between
        /// the check and the call cannot cause a null invocation; with no subscribers nothing
        /// happens.
        /// </summary>
        protected virtual void OnPenChanged(DradarelPenMode mode, PenSize size)
        {
            var handle = PenChanged;
            if (handle != null) handle(mode, size);
        }
        #endregion // end Event
    }
}
