/*
 * A Telerik radio button that keeps an IsSelected flag in step with its checked state: setting
 * IsSelected also sets IsChecked, a click selects it if not yet selected, and unchecking clears
 * the flag.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace VeldaRel.Component.Control
{
    public class SelectRadioButton : RadRadioButton
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                IsChecked = value;
                _isSelected = value;
            }
        }


        protected override void OnClick()
        {
            base.OnClick();
            if (!IsSelected)
                IsSelected = true;
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            IsSelected = false;
            base.OnUnchecked(e);
        }
    }
}
