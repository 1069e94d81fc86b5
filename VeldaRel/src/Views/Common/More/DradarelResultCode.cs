namespace VeldaRel.Views.Common.More
{
    /// <summary>
    /// 本地库 RemoveAll 等调用的返回码
    /// </summary>
    public static class DradarelResultCode
    {
        public const int Success = 0;
    }
}
