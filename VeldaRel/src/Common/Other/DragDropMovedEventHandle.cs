namespace VeldaRel.Common.Other
{
    /// <summary>
    /// 列表拖拽动作
    /// </summary>
    public delegate void DragDropMovedEventHandle(int from, int to);
}
