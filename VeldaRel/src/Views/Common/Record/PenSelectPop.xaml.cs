/*
 * Popup for choosing a whiteboard pen mode and pen size. It keeps the current choice in two fields
 * and reports every change through PenChanged, passing both values. Callers push in an existing
 * choice with ConfigPenMode and ConfigPenSize, which check the matching button and store the
 * value. Each button handler updates one field and raises the event with the pair. Picking a mode
 * leaves the popup open, while picking a size raises the event and then hides the popup.
 */
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Component.Control;
using VeldaRel.Views.Common.Whiteboard;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// PenSelectPop.xaml 的交互逻辑
    /// </summary>
    public partial class PenSelectPop
    {
        /// <summary>
        /// The fields start at Pen and Small, and the PenMode and PenSize properties report these
        /// values until a Config call or a button click changes them.
        /// </summary>
        private DradarelPenMode _penMode = DradarelPenMode.Pen;

        private PenSize _penSize = PenSize.Small;

        public PenSelectPop()
        {
            InitializeComponent();
        }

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
            // The mode is stored after the switch even when it matches no case; in that case no
            // button gets checked.
            _penMode = mode;
        }
        public DradarelPenMode PenMode => _penMode;
        public PenSize PenSize => _penSize;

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

        /// <summary>
        /// A mode handler sends the new mode with the unchanged size and keeps the popup open, so a
        /// size can still be chosen.
        /// </summary>
        private void OnSelectChalk(object sender, System.Windows.RoutedEventArgs e)
        {
            _penMode = DradarelPenMode.Chalk;
            OnPenChanged(PenMode, PenSize);
        }

        private void OnSelectPen(object sender, System.Windows.RoutedEventArgs e)
        {
            _penMode = DradarelPenMode.Pen;
            OnPenChanged(PenMode, PenSize);
        }

        private void OnSelectFluorescence(object sender, System.Windows.RoutedEventArgs e)
        {
            _penMode = DradarelPenMode.Fluorescence;
            OnPenChanged(PenMode, PenSize);
        }

        private void OnSelectSmallPen(object sender, System.Windows.RoutedEventArgs e)
        {
            _penSize = Views.Common.Record.PenSize.Small;
            OnPenChanged(PenMode, PenSize);
            // A size pick ends the selection: the event fires first with the current mode, and
            // then the popup is hidden.
            Hide();
        }

        private void OnSelectMediumPen(object sender, System.Windows.RoutedEventArgs e)
        {
            _penSize = Views.Common.Record.PenSize.Medium;
            OnPenChanged(PenMode, PenSize);
            Hide();
        }

        private void OnSelectLargePen(object sender, System.Windows.RoutedEventArgs e)
        {
            _penSize = Views.Common.Record.PenSize.Large;
            OnPenChanged(PenMode, PenSize);
            Hide();
        }

        #region 事件
        public event PenChangedEventHandle PenChanged;
        protected virtual void OnPenChanged(DradarelPenMode mode, PenSize size)
        {
            // The delegate is read once into a local, so the null check and the call use the same
            // handler list.
            var handle = this.PenChanged;
            if (handle != null)
            {
                handle(mode, size);
            }
        }
        #endregion
    }
}
