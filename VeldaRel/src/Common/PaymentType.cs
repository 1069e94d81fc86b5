namespace VeldaRel.Common
{
    ///<summary>
    ///付费类型
    ///</summary>
    public enum PaymentType
    {
        ///<summary>
        ///免费使用
        ///</summary>
        NoPay = 0,

        ///<summary>
        ///学校付费
        ///</summary>
        School = 1,

        ///<summary>
        ///学生付费
        ///</summary>
        Student = 2,
    }
}
