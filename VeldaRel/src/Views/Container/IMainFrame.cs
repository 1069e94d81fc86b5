namespace VeldaRel.Views.Container
{
    /// <summary>
    /// 主界面（角色页）：被替换时由 ViewManager 释放。
    /// </summary>
    public interface IMainFrame
    {
        void Dispose();
    }
}
