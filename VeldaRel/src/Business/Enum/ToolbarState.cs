using System;
namespace VeldaRel.Business.Enum
{
    /// <summary>
    /// 工具栏状态
    /// </summary>
    public enum ToolbarState
    {
        /// <summary>
        /// 预编辑
        /// </summary>
        PreEdit,
        /// <summary>
        /// 正在编辑
        /// </summary>
        Editing
    }
}
