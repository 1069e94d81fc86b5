// Stand-in for Telerik's RadRating (not served by any package registry): a row of stars setting Value, only the members VeldaRel uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class RadRating : ContentControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(RadRating),
                new PropertyMetadata(null, (d, e) => ((RadRating)d).ShowValue()));

        private readonly StackPanel _panel = new StackPanel { Orientation = Orientation.Horizontal };

        public RadRating()
        {
            Content = _panel;
        }

        /// <summary>
        /// The number of stars chosen (1 for the first); null until one is picked or set.
        /// </summary>
        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Shows Value only; clicks on the stars are ignored.
        /// </summary>
        public bool IsReadOnly { get; set; }

        public int NumberOfItemsToGenerate
        {
            get { return _panel.Children.Count; }
            set
            {
                _panel.Children.Clear();
                for (var i = 1; i <= value; i++)
                {
                    var score = i;
                    var item = new TextBlock { Text = "\u2605", FontSize = 20, Margin = new Thickness(2, 0, 2, 0) };
                    item.MouseLeftButtonUp += (sender, e) =>
                    {
                        if (!IsReadOnly) Value = score;
                    };
                    _panel.Children.Add(item);
                }
                ShowValue();
            }
        }

        /// <summary>
        /// Fills the first stars up to Value, rounded to the nearest whole star.
        /// </summary>
        private void ShowValue()
        {
            var filled = Math.Round(Value ?? 0);
            for (var i = 0; i < _panel.Children.Count; i++)
            {
                ((TextBlock)_panel.Children[i]).Foreground = i < filled ? Brushes.Orange : Brushes.LightGray;
            }
        }
    }
}
