namespace VeldaRel.Bridger.Activity
{
    /// <summary>
    /// Outcome reported by DradarelInClassTeacher.InClassStartActivity. For the two Ask values the
    /// handler's answer goes back to the engine: AskSequeezeOut takes 0 (go on) or -1 (give up),
    /// AskResume 0 (resume), 1 (start anew) or -1 (give up).
    /// </summary>
    public enum InClassTeacherStartActivityFlag
    {
        Ok = 0,
        Failed = 1,
        AskSequeezeOut = 2,
        AskResume = 3,
        ResumeOk = 4,
        ResumeFailed = 5
    }
}
