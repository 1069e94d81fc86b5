using System.Windows;
using System.Windows.Controls;
using Common = VeldaRel.Common;

namespace VeldaRel.Pages.Login
{
    /// <summary>
    /// 角色切换控件
    /// </summary>
    public partial class RoleSwitchControl
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public RoleSwitchControl()
        {
            InitializeComponent();
        }

        #region UI元件事件相关

        /// <summary>
        /// 角色切换为教师
        /// </summary>
        /// <param name="sender">事件提交者</param>
        /// <param name="e">事件参数</param>
        private void OnSwitchTeacher(object sender, RoutedEventArgs e)
        {
            // The event is raised on every click, even when the role does not change, because this
            // control stores no current role.
            OnNotifyRoleSwitch(Common.UserType.Teacher);
        }

        /// <summary>
        /// 角色切换为学生
        /// </summary>
        /// <param name="sender">事件提交者</param>
        /// <param name="e">事件参数</param>
        private void OnSwitchStudent(object sender, RoutedEventArgs e)
        {
            OnNotifyRoleSwitch(Common.UserType.Student);
        }

        #endregion UI元件事件相关

        /// <summary>
        /// 通知角色类别改变
        /// </summary>
        public delegate void NotifyRoleSwitchEventHandel(Common.UserType type);

        /// <summary>
        /// 通知角色类别改变
        /// </summary>
        public event NotifyRoleSwitchEventHandel NotifyRoleSwitch;

        /// <summary>
        /// 通知角色类别改变
        /// </summary>
        /// <param name="type">角色类别</param>
        protected virtual void OnNotifyRoleSwitch(Common.UserType type)
        {
            // Copying to a local first means a handler removed between the null check and the call
            // cannot cause a NullReferenceException.
            var handler = NotifyRoleSwitch;
            if (handler != null)
            {
                handler(type);
            }
        }
    }
}
