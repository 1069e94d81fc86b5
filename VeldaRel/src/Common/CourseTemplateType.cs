namespace VeldaRel.Common
{
    /// <summary>
    /// Offline and Local share a comment but are distinct values, 0 and 1.
    /// </summary>
    public enum CourseTemplateType
    {
         /// <summary>
        ///本机创建
        /// </summary>
        Offline = 0,
       
        /// <summary>
        ///本机创建
        /// </summary>
        Local = 1,
        
        /// <summary>
        ///云端创建
        /// </summary>
        Cloud = 2,
       
        /// <summary>
        ///精品课创建
        /// </summary>
        Resource = 3,
       
    }
}
