namespace VeldaRel.Common
{
    ///<summary>
    ///本软件用户类型 根据不同的软件品牌设置相应的默认角色
    ///</summary>
    public enum UserType
    {
        ///<summary>
        /// 无角色
        ///</summary>
        None = -1,
        
        ///<summary>
        ///系统管理员
        ///</summary>
        Administrator = 0,
        
        ///<summary>
        ///教师
        ///</summary>
        Teacher = 1,
        
        ///<summary>
        ///学生
        ///</summary>
        Student = 2,
        
        ///<summary>
        ///管理员身份
        ///</summary>
        TeacherAndStudent=3,
        ///<summary>
        ///已激活教师身份
        /// </summary>
        ActivedTeacherAndStudent=4


    }
}
