namespace VeldaRel.ImageLoad
{
    /// <summary>
    /// 图片类型
    /// </summary>
    public enum PictureType
    {
        /// <summary>
        /// Values are implicit from 0, so inserting or reordering members shifts their numbers.
        /// </summary>
        ClassThumbnail,     //课程封面 
        CourseThumbnail,    //课程缩略图
        QuestionThumbail,
        AnswerThumbail,
        LogoThumbail
    }
}
