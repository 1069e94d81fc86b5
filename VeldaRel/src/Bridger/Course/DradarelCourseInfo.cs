namespace VeldaRel.Bridger.Course
{
    /// <summary>
    /// Managed copy of a course's info record (DradarelInnerCourseInfo), named as the engine
    /// names it.
    /// </summary>
    public class DradarelCourseInfo
    {
        public string guid;
        public uint id;
        public string create_time;
        public string description;
        public int duration;
        public string subject_name;
        public int subject_type;
        public string last_modify_time;
        public string name;
        public string thumbnail_file_name;
        public DradarelCourseContentType content_type;
        public int study_stage;
        public string study_stage_name;
        public int grade;
        public string grade_name;
        public string tag;
    }
}
