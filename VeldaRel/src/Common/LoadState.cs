namespace VeldaRel.Common
{
    ///<summary>
    ///加载状态
    ///</summary>
    public enum LoadState
    {
        ///<summary>
        ///加载中
        ///</summary>
        Loading = 0,

        ///<summary>
        ///加载失败
        ///</summary>
        Failed,

        ///<summary>
        ///加载完成
        ///</summary>
        Success
    }
}
