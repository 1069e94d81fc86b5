namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Identifies a course to download into, or play from, the course cache.
    /// </summary>
    public struct DradarelCacheCourseInfo
    {
        public int content_version;
        public string name;
        public string guid;
        public int course_id;
        public int class_id;
    }
}
