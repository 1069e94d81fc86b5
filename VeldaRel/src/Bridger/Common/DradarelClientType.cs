namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Who uses a course cache or a play record: the engine keeps them apart per role.
    /// </summary>
    public enum DradarelClientType
    {
        None = 0,
        Teacher = 1,
        Student = 2,
        Guest = 3
    }
}
