namespace VeldaRel.Common
{
    /// <summary>
    /// Values are Windows 0 through IosPhone 4, and the order must not change.
    /// </summary>
    public enum SoftwareType
    {
        ///<summary>
        ///Windows客户端
        ///</summary>
        Windows = 0,

        ///<summary>
        ///安卓平板客户端
        ///</summary>
        AndroidPad,

        ///<summary>
        ///安卓手机客户端
        ///</summary>
        AndroidPhone,

        ///<summary>
        ///苹果平板客户端
        ///</summary>
        IosPad,

        ///<summary>
        ///苹果手机客户端
        ///</summary>
        IosPhone,
    }
}
