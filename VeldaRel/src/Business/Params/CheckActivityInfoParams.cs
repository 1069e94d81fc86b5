using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    public class CheckActivityInfoParams
    {
        public string Guid { get; set; }

        public IList<string> QuestionGuidList { get; set; }

        public int TeacherId { get; set; }
    }
}
