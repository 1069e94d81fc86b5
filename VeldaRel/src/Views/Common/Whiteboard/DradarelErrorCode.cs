namespace VeldaRel.Views.Common.Whiteboard
{
    /// <summary>
    /// 白板引擎调用的返回码（引擎返回 int，0 为成功）
    /// </summary>
    public static class DradarelErrorCode
    {
        public const int Error_Ok = 0;
    }
}
