using System;
namespace VeldaRel.Views.Common.ClassTest.Common
{
    /// <summary>
    /// 加载主界面的问题（截图题）
    /// 从练习主界面
    /// </summary>
    public delegate Int32 AppendScreenCaptureQuestionEventHandle(String guid);
}
