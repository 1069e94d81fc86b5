namespace VeldaRel.Views.Common.Whiteboard
{
    /// <summary>
    /// 图形编辑栏的操作
    /// </summary>
    public enum ShapeEditType
    {
        /// <summary>
        /// Values are implicit from 0 in this order, so reordering changes them.
        /// </summary>
        Edit,
        AddGif,
        AddAnimation,
        Delete,
        Position,
        Crop
    }
}
