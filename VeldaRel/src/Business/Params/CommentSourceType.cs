/*
 * Comment source codes; All is 0, so it is also the default value.
 */
namespace VeldaRel.Business.Params
{
    public enum CommentSourceType
    {
        All = 0,
        Teacher=1,//教师
        Student=2//学生评价
    }
}
