/*
 * Popup for picking an eraser action: erase a whole stroke, clear the screen, or use an area
 * eraser in one of three sizes. ConfigEraserSize lets the owner sync the size buttons and the
 * stored size from outside. Each action raises EraserChanged with a mode and a size and then hides
 * the popup. Choosing a size also switches the mode to the area eraser, and the chosen size is
 * kept for later clicks on the eraser button.
 */
using System.Windows;

namespace VeldaRel.Views.Common.Record
{
    public partial class EraserSelectPop
    {
        private PenSize _penSize = PenSize.Small;

        public EraserSelectPop()
        {
            this.InitializeComponent();
        }

        public void ConfigEraserSize(PenSize size)
        {
            // A size outside the three listed cases leaves every button as it was but is still
            // stored in _penSize.
            switch (size)
            {
                case PenSize.Small:
                    this.SmallPenButton.IsChecked = true;
                    break;
                case PenSize.Medium:
                    this.MediumPenButton.IsChecked = true;
                    break;
                case PenSize.Large:
                    this.LargePenButton.IsChecked = true;
                    break;
            }
            _penSize = size;
        }

        public PenSize PenSize
        {
            get { return _penSize; }
        }

        private void OnEraseStroke(object sender, RoutedEventArgs e)
        {
            // Stroke and screen erasing ignore the stored size and always report Small, and the
            // stored size stays unchanged for later area erasing.
            this.OnEraserChanged(EraserMode.Stroke, PenSize.Small);
            this.Hide();
        }

        private void OnClearScreen(object sender, RoutedEventArgs e)
        {
            this.OnEraserChanged(EraserMode.Screen, PenSize.Small);
            this.Hide();
        }

        private void OnClickEraser(object sender, RoutedEventArgs e)
        {
            // Reuses the last chosen or configured size, which starts as Small.
            this.OnEraserChanged(EraserMode.Eraser, this.PenSize);
            this.Hide();
        }

        private void OnSelectSmallPen(object sender, RoutedEventArgs e)
        {
            _penSize = PenSize.Small;
            // Checking the eraser radio button keeps the mode shown in the popup in line with the
            // Eraser mode reported below.
            this.EraserRadRadioButton.IsChecked = true;
            this.OnEraserChanged(EraserMode.Eraser, this.PenSize);
            this.Hide();
        }

        private void OnSelectMediumPen(object sender, RoutedEventArgs e)
        {
            _penSize = PenSize.Medium;
            this.EraserRadRadioButton.IsChecked = true;
            this.OnEraserChanged(EraserMode.Eraser, this.PenSize);
            this.Hide();
        }

        private void OnSelectLargePen(object sender, RoutedEventArgs e)
        {
            _penSize = PenSize.Large;
            this.EraserRadRadioButton.IsChecked = true;
            this.OnEraserChanged(EraserMode.Eraser, this.PenSize);
            this.Hide();
        }

        public event EraserChangedEventHandle EraserChanged;

        /// <summary>
        /// The handler is read into a local before it is checked, so a subscriber that unsubscribes
        /// in between cannot cause a null call.
        /// </summary>
        protected virtual void OnEraserChanged(EraserMode mode, PenSize size)
        {
            EraserChangedEventHandle handle = EraserChanged;
            if (handle != null) handle(mode, size);
        }
    }
}
