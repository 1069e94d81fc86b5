/*
 * User roles from -1 to 4; because None is -1, a zeroed value reads as Administrator, not as None.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum UserType
    {
        None = -1,
        Administrator = 0, //系统方人员
        Teacher = 1,
        Student = 2,
        TeacherAndStudent = 3, //教师/学生
        ActivedTeacherAndStudent = 4, //激活的教师/学生
    }
}
