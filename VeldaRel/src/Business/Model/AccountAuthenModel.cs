namespace VeldaRel.Business.Model
{
    public class AccountAuthenModel
    {
        /// <summary>
        /// IsAuthen is an int here, as in AccountModel.
        /// </summary>
        public int IsAuthen { get; set; }

        public string Reason { get; set; }
    }
}
