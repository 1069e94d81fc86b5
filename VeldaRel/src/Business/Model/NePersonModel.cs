namespace VeldaRel.Business.Model
{
    public class NePersonModel
    {
        public string AccId { get; set; }

        public string Account { get; set; }

        public int AccountId { get; set; }

        public string NickName { get; set; }

        public int UserType { get; set; }
    }
}
