/*
 * A modal confirmation window showing a grade model. Show creates it with the given owner, sets
 * the model as GradePanel's DataContext, blocks in ShowDialog and returns true only if OK was
 * clicked.
 */
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business.Model;

namespace VeldaRel.Component.SelectGrade
{
    /// <summary>
    /// SelectGradeTipsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectGradeTipsWindow
    {
        /// <summary>
        /// Stays false when the window is closed by Cancel or any way other than OK.
        /// </summary>
        private bool _ret;

        public SelectGradeTipsWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged from the element wired to this handler.
            DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            _ret = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _ret = false;
            Close();
        }

        public static bool Show(Window owner, GradeModel model)
        {
            SelectGradeTipsWindow w = new SelectGradeTipsWindow()
            {
                Owner = owner,
                GradePanel = { DataContext = model }
            };
            w.ShowDialog();
            return w._ret;
        }
    }
}
