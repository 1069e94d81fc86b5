/*
 * Code-behind for a user control that only loads its XAML-defined content and adds no behavior or
 * state of its own.
 */
using System.Windows.Controls;
using VeldaRel.Business.Model;

namespace VeldaRel.Views.Common.ClassTest.Common
{
    /// <summary>
    /// Interaction logic for ActivityRecordInfoControl.xaml
    /// </summary>
    public partial class ActivityRecordInfoControl : UserControl
    {
        public ActivityRecordInfoControl()
        {
            InitializeComponent();
        }

       
    }
}
