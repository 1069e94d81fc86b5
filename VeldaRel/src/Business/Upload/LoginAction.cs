/*
 * Login steps as bit flags; each value is a power of two, so steps combine with bitwise OR, for
 * example SchoolImageList|RootUrlList gives 3.
 */
using System;
namespace VeldaRel.Business.Upload
{
    /// <summary>
    /// 登陆应该有的动作
    /// </summary>
    [Flags]
    public enum LoginAction
    {
        None = 0,
        SchoolImageList = 1,
        RootUrlList = 2,
        CommonList = 4,
        TeacherSubjectList = 8,
        CourseCategory = 16
    }
}
