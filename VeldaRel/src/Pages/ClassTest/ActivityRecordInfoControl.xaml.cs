/*
 * User control whose constructor only loads its XAML-defined content; it adds no behaviour of its
 * own.
 */
using System.Windows.Controls;

namespace VeldaRel.Pages.ClassTest
{
    /// <summary>
    /// 活动记录控件
    /// </summary>
    public partial class ActivityRecordInfoControl : UserControl
    {
        /// <summary>
        /// 构造
        /// </summary>
        public ActivityRecordInfoControl()
        {
            InitializeComponent();
        }
    }
}
