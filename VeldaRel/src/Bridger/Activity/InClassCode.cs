namespace VeldaRel.Bridger.Activity
{
    /// <summary>
    /// Why an in-class activity or its network ended, as reported with the state callbacks.
    /// </summary>
    public enum InClassCode
    {
        Ok = 0,
        TeacherGiveup = 1,
        NetworkException = 2,
        SequeezeOut = 3,
        InClassSequeezeOut = 4
    }
}
