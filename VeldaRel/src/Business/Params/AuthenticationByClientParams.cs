namespace VeldaRel.Business.Params
{
    public class AuthenticationByClientParams
    {
        public int AccountId { get; set; }

        public string ContactsName { get; set; }

        public string ContactsPhone { get; set; }

        public string IdNumber { get; set; }

        public string IdTypes { get; set; }

        public string PersonIdentity { get; set; }

        public string PersonIdentityPic { get; set; }

        public string SchoolName { get; set; }
    }
}
