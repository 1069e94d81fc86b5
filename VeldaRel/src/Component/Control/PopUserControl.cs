using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VeldaRel.Component.Control
{
    /// <summary>
    /// Base of the popups: the control shows itself inside a Popup placed against PlacementTarget.
    /// Derived popups may declare Show(x) overloads of their own; Show() and Hide() stay reachable.
    /// </summary>
    public class PopUserControl : UserControl
    {
        private Popup _popup;

        public event EventHandler Opened;
        public event EventHandler Closed;

        /// <summary>
        /// The Popup that holds this control, created on first use.
        /// </summary>
        public Popup ContentPopup()
        {
            if (_popup == null)
            {
                _popup = new Popup { Child = this, AllowsTransparency = true };
                _popup.Opened += (s, e) => Opened?.Invoke(this, e);
                _popup.Closed += (s, e) => Closed?.Invoke(this, e);
            }
            return _popup;
        }

        public UIElement PlacementTarget
        {
            get { return ContentPopup().PlacementTarget; }
            set { ContentPopup().PlacementTarget = value; }
        }

        public PlacementMode Placement
        {
            get { return ContentPopup().Placement; }
            set { ContentPopup().Placement = value; }
        }

        /// <summary>
        /// False closes the popup on a click outside it.
        /// </summary>
        public bool StaysOpen
        {
            get { return ContentPopup().StaysOpen; }
            set { ContentPopup().StaysOpen = value; }
        }

        public double HorizontalOffset
        {
            get { return ContentPopup().HorizontalOffset; }
            set { ContentPopup().HorizontalOffset = value; }
        }

        public double VerticalOffset
        {
            get { return ContentPopup().VerticalOffset; }
            set { ContentPopup().VerticalOffset = value; }
        }

        public void Show()
        {
            ContentPopup().IsOpen = true;
        }

        public void Hide()
        {
            ContentPopup().IsOpen = false;
        }
    }
}
