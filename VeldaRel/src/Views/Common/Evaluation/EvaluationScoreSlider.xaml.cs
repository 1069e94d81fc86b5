/*
 * Defines a rating slider with two dependency properties, Value and MaxValue, so markup can bind
 * and animate them. The CLR properties only wrap GetValue and SetValue and add no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VeldaRel.Views.Common.Evaluation
{
    /// <summary>
    /// EvaluationScoreSlider.xaml 的交互逻辑
    /// </summary>
    public partial class EvaluationScoreSlider
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double),
            typeof(EvaluationScoreSlider), new PropertyMetadata((double)0));

        /// <summary>
        /// Registered defaults are 5 for MaxValue and 0 for Value, so an unconfigured slider starts
        /// at 0 out of a maximum of 5.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double),
            typeof(EvaluationScoreSlider), new PropertyMetadata((double)5));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }


        public EvaluationScoreSlider()
        {
            InitializeComponent();
        }
    }
}
