/*
 * Shows the comment records in a separate, draggable window. The static Show creates the window
 * with its owner and course id and displays it without blocking; the Loaded handler then hands the
 * id to the embedded record control once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace VeldaRel.Views.Common.Evaluation
{
    /// <summary>
    /// 查看评价记录窗口
    /// </summary>
    public partial class WatchEvaluationWindow : Window//查看评价窗口
    {
        public WatchEvaluationWindow()
        {
            InitializeComponent();
            Loaded += WatchEvaluationWindow_Loaded;
        }

        /// <summary>
        /// 课程ID
        /// </summary>
        private int _courseId;
        /// <summary>
        /// 是否加载
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// 加载
        /// </summary>
        private void WatchEvaluationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                // _loaded is set before Config so a repeated Loaded event cannot start a second
                // load.
                _loaded = true;
                RecordControl.Config(_courseId);
            }
        }
        //以下内容都是界面操作，不重要
        /// <summary>
        /// 拖动
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left mouse button to be held, which this handler guarantees.
            DragMove();
        }
        /// <summary>
        /// 返回
        /// </summary>
        private void OnReturn(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 打开
        /// </summary>
        public static void Show(Window owner, int courseId)
        {
            // _courseId is set in the initializer, before Show leads to Loaded, which reads it.
            var window = new WatchEvaluationWindow { Owner = owner, _courseId = courseId };
            window.Show();
        }
    }
}
