using System.Collections.Generic;
using System.Linq;
using VeldaRel.Common.Const;

namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 批阅可选的分数：1 到 SiteConst.MaxStudentScore，得分记为其在列表中的位置
    /// </summary>
    public class ScoreListViewModel
    {
        public IList<ScoreInfo> ScoreList { get; } = Enumerable.Range(1, SiteConst.MaxStudentScore).Select(t => new ScoreInfo { Score = t }).ToList();
    }
}
