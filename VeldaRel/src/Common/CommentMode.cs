namespace VeldaRel.Common
{
    ///<summary>
    ///批改选项
    ///</summary>
    public enum CommentMode
    {
        ///<summary>
        ///未设置
        ///</summary>
        None = 0,

        ///<summary>
        ///可批改，但无限制
        ///</summary>
        Optional,

        ///<summary>
        ///必须做批改
        ///</summary>
        Required,

        ///<summary>
        ///禁止批改
        ///</summary>
        Forbid,
    }
}
