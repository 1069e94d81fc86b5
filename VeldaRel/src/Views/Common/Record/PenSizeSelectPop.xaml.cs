/*
 * Implements a popup for choosing a Small, Medium or Large pen. Show(size) checks the matching
 * button and stores that size, then shows the popup. Each selection handler stores the new size,
 * raises PenSizeChanged and hides the popup. PenSize reports the last configured or selected size,
 * which is Small before either happens.
 */
namespace VeldaRel.Views.Common.Record
{
    using System.Windows;

    using VeldaRel.Component.Control;

    public delegate void PenSizeChangedEventHandle(PenSize size);
    public partial class PenSizeSelectPop : PopUserControl
    {
        #region Fields
        private PenSize _penSize = PenSize.Small;
        #endregion

        #region Events
        public event PenSizeChangedEventHandle PenSizeChanged;
        #endregion

        #region Ctor
        public PenSizeSelectPop()
        {
            this.InitializeComponent();
        }
        #endregion
        #region Properties
        public PenSize PenSize
        {
            get { return this._penSize; }
        }
        #endregion

        public void Show(PenSize size)
        {
            this.ConfigPenSize(size);
            this.Show();
        }
        /// <summary>
        /// A value outside the three cases leaves every button untouched but is still stored. No
        /// PenSizeChanged is raised here, because this only reflects the caller's current size.
        /// </summary>
        private void ConfigPenSize(PenSize size)
        {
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
            this._penSize = size;
        }
        private void OnSelectSmallPen(object sender, RoutedEventArgs e)
        {
            this._penSize = PenSize.Small;
            // The event is raised before Hide is called, so subscribers see the new size while the
            // popup is still shown.
            OnPenSizeChanged(this.PenSize);
            this.Hide();
        }

        private void OnSelectMediumPen(object sender, RoutedEventArgs e)
        {
            this._penSize = PenSize.Medium;
            OnPenSizeChanged(this.PenSize);
            this.Hide();
        }

        private void OnSelectLargePen(object sender, RoutedEventArgs e)
        {
            this._penSize = PenSize.Large;
            OnPenSizeChanged(this.PenSize);
            this.Hide();
        }
        protected virtual void OnPenSizeChanged(PenSize size)
        {
            if (this.PenSizeChanged != null)
                this.PenSizeChanged(size);
        }
    }
}
