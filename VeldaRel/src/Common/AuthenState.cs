namespace VeldaRel.Common
{
    /// <summary>
    /// Values run Unauthenticated 0 through Failed 3, and Failed comes after Authenticated.
    /// </summary>
    public enum AuthenState
    {
        ///<summary>
        ///未获取鉴权资格
        ///</summary>
        Unauthenticated = 0,

        ///<summary>
        ///获取鉴权信息中
        ///</summary>
        Authenticating,

        ///<summary>
        ///获取鉴权信息成功
        ///</summary>
        Authenticated,

        ///<summary>
        ///获取鉴权信息失败
        ///</summary>
        Failed
    }
}
