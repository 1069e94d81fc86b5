namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 系统消息列表（“更多”窗口持有，本代的界面尚未显示系统消息）。
    /// </summary>
    public class SystemInfoListViewModel
    {
    }
}
