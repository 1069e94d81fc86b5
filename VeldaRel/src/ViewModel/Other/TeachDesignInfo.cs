namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 资源库教学设计列表的一项；与学案同样的信息，详情页按学案显示
    /// </summary>
    public class TeachDesignInfo : LearnPlanInfo
    {
    }
}
