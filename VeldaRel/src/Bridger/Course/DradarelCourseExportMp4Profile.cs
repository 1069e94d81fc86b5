namespace VeldaRel.Bridger.Course
{
    /// <summary>
    /// Size and bit rate of an exported MP4.
    /// </summary>
    public enum DradarelCourseExportMp4Profile
    {
        Mp4Profile854X480800Kbps = 0
    }
}
