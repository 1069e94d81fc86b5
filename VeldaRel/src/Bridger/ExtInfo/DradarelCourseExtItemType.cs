namespace VeldaRel.Bridger.ExtInfo
{
    /// <summary>
    /// Kind of an item in a course's related content.
    /// </summary>
    public enum DradarelCourseExtItemType
    {
        DradarelCourseExtItemTypeCourse = 0,
        DradarelCourseExtItemTypeText = 1,
        DradarelCourseExtItemTypeUrl = 2,
        DradarelCourseExtItemTypeAttatchment = 3
    }
}
