using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    public class CheckActivityAnswerInfoParams
    {
        public int ActivityId { get; set; }

        public IList<string> GuidList { get; set; }
    }
}
