using System.Collections.Generic;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Deletion request; QuestionIdList is null unless a list is assigned.
    /// </summary>
    public class DeleteCloudQuestionParams
    {
        public IList<int> QuestionIdList { get; set; }

        public int TeacherId { get; set; }
    }
}
