/*
 * Popup control that opens its embedded SubjectComboBox's drop-down when shown and passes
 * SelectionChanged subscriptions through to it.
 */
using System.Windows;
using VeldaRel.Component.Control;

namespace VeldaRel.SubjectFilter.XAML
{
    /// <summary>
    /// SubjectListFilter.xaml 的交互逻辑
    /// </summary>
    public partial class SubjectListFilter : PopUserControl
    {
        public SubjectListFilter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the base Show; the drop-down is opened after the popup is shown.
        /// </summary>
        public new void Show()
        {
            
            base.Show();
            this.SubjectComboBox.Extend();
        }

        /// <summary>
        /// Subscribers are attached directly to the inner combo box's event.
        /// </summary>
        public event SelectionChangedEvent SelectionChanged
        {
            add
            {
                this.SubjectComboBox.SelectionChanged += value;
            }
            remove
            {
                this.SubjectComboBox.SelectionChanged -= value;
            }

        }
    }
}
