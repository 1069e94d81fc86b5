/*
 * Login callbacks, one of which carries the UserType being switched to.
 */
using VeldaRel.Common;

namespace VeldaRel.Pages.Login
{
    public delegate void NotifyRoleSwitchEventHandel(UserType type);

    /// <summary>
    /// 结束引导界面，通知主界面
    /// </summary>
    public delegate void EndGuideEventHandle();
}
