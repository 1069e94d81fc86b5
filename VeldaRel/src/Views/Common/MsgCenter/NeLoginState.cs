namespace VeldaRel.Views.Common.MsgCenter
{
    /// <summary>
    /// 云信登录状态
    /// </summary>
    public enum NeLoginState
    {
        /// <summary>
        /// None is 0, the value an unset field holds.
        /// </summary>
        None,
        Logining,
        Successed
    }
}
