namespace VeldaRel.Bridger.Course
{
    /// <summary>
    /// Kind of course content. The values are the flags the server uses for course types
    /// (FunConst.DradarelCourseTypeToEnum), so a server type code casts straight to this enum.
    /// </summary>
    public enum DradarelCourseContentType
    {
        None = 0,
        /// <summary>
        /// The engine's name for None: no type filter.
        /// </summary>
        kNone = None,
        Dradarel = 1,
        Video = 2,
        Homework = 4
    }
}
