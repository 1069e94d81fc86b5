/*
 * Turns the teacher and student buttons into one NotifyRoleSwitch event that carries the chosen
 * UserType. Each click handler calls OnNotifyRoleSwitch, which raises the event only when a
 * listener is attached.
 */
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.Enum;

namespace VeldaRel.Views.Login
{
    public delegate void NotifyRoleSwitchEventHandel(UserType type);

    /// <summary>
    /// RoleSwitchControl.xaml 的交互逻辑
    /// </summary>
    public partial class RoleSwitchControl
    {
        public RoleSwitchControl()
        {
            InitializeComponent();
        }

        private void OnSwitchTeacher(object sender, RoutedEventArgs e)
        {
            OnNotifyRoleSwitch(UserType.Teacher);
        }

        private void OnSwitchStudent(object sender, RoutedEventArgs e)
        {
            OnNotifyRoleSwitch(UserType.Student);
        }

        public event NotifyRoleSwitchEventHandel NotifyRoleSwitch;

        /// <summary>
        /// Virtual, so a subclass can act on a switch before listeners see it.
        /// </summary>
        protected virtual void OnNotifyRoleSwitch(UserType type)
        {
            NotifyRoleSwitch?.Invoke(type);
        }

    }
}
