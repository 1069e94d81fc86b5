namespace VeldaRel.Business.Params
{
    public class ActivationEmailParam
    {
        public string Account { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// The property name is the key used when serialized. Renaming it changes what the
        /// receiving side gets.
        /// </summary>
        public string Passowrd { get; set; }
    }
}
