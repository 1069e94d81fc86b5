namespace VeldaRel.Views.Common.More
{
    /// <summary>
    /// api/Account/SetPassWordByThird 的返回值
    /// </summary>
    public enum SetPassWordByThirdResult
    {
        Fail = 0,
        Success = 1,
        /// <summary>
        /// 成功，服务器附带提示信息
        /// </summary>
        SuccessAndHasInfos = 2,
        /// <summary>
        /// 不存在该账号的绑定记录
        /// </summary>
        NotExist = 3
    }
}
