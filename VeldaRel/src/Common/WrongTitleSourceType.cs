namespace VeldaRel.Common
{
    ///<summary>
    ///错题来源类型
    ///</summary>
    public enum WrongTitleSourceType
    {
        ///<summary>
        ///测试
        ///</summary>
        Activity = 1,

        ///<summary>
        ///随堂测
        ///</summary>
        Course,
    }
}
