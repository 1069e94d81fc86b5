using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class AuthCodeModel
    {
        public string AuthCodeToken { get; set; }

        /// <summary>
        /// Both code lists are IList&lt;string&gt; and may be null when absent.
        /// </summary>
        public IList<string> FullAuthCode { get; set; }

        public IList<string> RightAuthCode { get; set; }
    }
}
