using System.Collections.Generic;
using System.Linq;
using VeldaRel.Common.Const;

namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 批阅可选的分数：0 到 SiteConst.MaxStudentScore，在列表中的位置即得分
    /// </summary>
    public class ScoreListViewModel
    {
        /// <summary>
        /// Range(0, Max + 1) includes the maximum: a maximum of 10 gives 11 entries, 0 to 10, each
        /// at the index equal to its score.
        /// </summary>
        public IList<ScoreInfo> ScoreList { get; } = Enumerable.Range(0, SiteConst.MaxStudentScore + 1).Select(t => new ScoreInfo { Score = t }).ToList();
    }
}
