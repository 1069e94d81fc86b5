namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Nickname change request; the class name keeps its spelling as is.
    /// </summary>
    public class ModifyNcikNameParam
    {
        public string Account { get; set; }

        public string NickName { get; set; }
    }
}
