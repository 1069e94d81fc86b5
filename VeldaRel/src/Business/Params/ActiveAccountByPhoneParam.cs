namespace VeldaRel.Business.Params
{
    public class ActiveAccountByPhoneParam
    {
        public string Account { get; set; }

        public string Phone { get; set; }
    }
}
