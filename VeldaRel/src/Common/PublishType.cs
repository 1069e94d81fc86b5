namespace VeldaRel.Common
{
    ///<summary>
    ///发布类型
    ///</summary>
    public enum PublishType
    {
        ///<summary>
        ///直接发布
        ///</summary>
        Publish = 0,

        ///<summary>
        ///关联签约资源发布
        ///</summary>
        AssociationPublish = 1,
    }
}
