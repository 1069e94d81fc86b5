namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Password retrieval; AuthCode and AuthCodeToken are sent together with Account.
    /// </summary>
    public class RetrievePasswordParam
    {
        public string Account { get; set; }

        public string AuthCode { get; set; }

        public string AuthCodeToken { get; set; }
    }
}
