namespace VeldaRel.Common.Other
{
    /// <summary>
    /// 退出的类型
    /// </summary>
    public enum ExitType
    {
        /// <summary>
        /// 未知
        /// </summary>
        None,

        /// <summary>
        /// 软件自动更新，退出老版本
        /// </summary>
        UpdateExit,

        /// <summary>
        /// 被强制退出（典型为时间服务器认为系统时间不正确）
        /// </summary>
        ForceExit
    }
}
