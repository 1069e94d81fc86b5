namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Info request; AccId and GroupId are strings, while NimType is an int.
    /// </summary>
    public class NeGetWkInfoParams
    {
        public string AccId { get; set; }

        public string GroupId { get; set; }

        public int NimType { get; set; }
    }
}
