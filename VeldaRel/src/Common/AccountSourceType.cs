namespace VeldaRel.Common
{
    ///<summary>
    ///账号来源类型
    ///</summary>
    public enum AccountSourceType
    {
        ///<summary>
        ///系统生成
        ///</summary>
        System = 1,

        ///<summary>
        ///自主注册
        ///</summary>
        Register = 2,
    }
}
