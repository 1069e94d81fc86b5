namespace VeldaRel.Utils.ImageLoad
{
    /// <summary>
    /// Implicit values 0 to 5 in declaration order; Class is the default value.
    /// </summary>
    public enum ThumbnailType
    {
        /// <summary>
        /// 班级图片
        /// </summary>
        Class,
        /// <summary>
        /// 课程图片
        /// </summary>
        Course,
        /// <summary>
        /// 问题图片
        /// </summary>
        Question,
        /// <summary>
        /// 答案图片
        /// </summary>
        Answer,
        /// <summary>
        /// Fc图片
        /// </summary>
        Logo,
        /// <summary>
        /// 课业图片
        /// </summary>
        HomeWork
    }
}
