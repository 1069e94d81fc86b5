namespace VeldaRel.Common
{
    /// <summary>
    /// Values are Local 0 and Cloud 1.
    /// </summary>
    public enum TestActivitySourceType
    {
        ///<summary>
        ///本地资源
        ///</summary>
        Local = 0,

        ///<summary>
        ///云空间资源
        ///</summary>
        Cloud,
    }
}
