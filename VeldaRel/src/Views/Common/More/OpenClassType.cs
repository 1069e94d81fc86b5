/*
 * Class kinds; None is 0, followed by Normal, Public and Trial.
 */
namespace VeldaRel.Views.Common.More
{
    public enum OpenClassType
    {
        None = 0,
        Normal, //普通班级
        Public, //开放班
        Trial   //试看班
    }
}
