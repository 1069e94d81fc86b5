/*
 * Defines a user control whose size and corner radii are given by callers through four string
 * dependency properties. The constructor loads the markup and then makes the control its own data
 * context, so bindings in its markup that name no source read these properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace fc_talking_manager_user_control
{
    /// <summary>
    /// BusyRounding.xaml 的交互逻辑
    /// </summary>
    public partial class BusyRounding : UserControl
    {
        /// <summary>
        /// Each property is registered without metadata, so it stays null until a caller sets it
        /// and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty gridWidthProperty= DependencyProperty.Register("gridWidth",typeof(string),typeof(BusyRounding));
        public static readonly DependencyProperty gridHeightProperty = DependencyProperty.Register("gridHeight", typeof(string), typeof(BusyRounding));
        public static readonly DependencyProperty radiusXProperty=DependencyProperty.Register("radiusX",typeof(string),typeof(BusyRounding));
        public static readonly DependencyProperty radiusYProperty = DependencyProperty.Register("radiusY", typeof(string), typeof(BusyRounding));

        /// <summary>
        /// 矩形长度，由调用方设置
        /// </summary>
        public string radiusX
        {
            // The wrapper only forwards to GetValue and SetValue, and bindings and styles skip it,
            // so logic added here would not run for them.
            get { return (string)GetValue(radiusXProperty); }
            set { SetValue(radiusXProperty, value); }
        }

        /// <summary>
        /// 矩形宽度，由调用方设置
        /// </summary>
        public string radiusY
        {
            get { return (string)GetValue(radiusYProperty); }
            set { SetValue(radiusYProperty, value); }
        }

        /// <summary>
        /// 控件高度，由调用方设置
        /// </summary>
        public string gridHeight
        {
            get { return (string)GetValue(gridHeightProperty); }
            set { SetValue(gridHeightProperty, value); }
        }

        /// <summary>
        /// 控件宽度，由调用方设置
        /// </summary>
        public string gridWidth
        {
            get { return (string)GetValue(gridWidthProperty); }
            set {SetValue(gridWidthProperty,value);}
        }

        public BusyRounding()
        {
            InitializeComponent();
            // Makes binding paths in the markup resolve against this instance's properties.
            this.DataContext = this;
        }
    }
}
