using System;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// 题目被移除的回调函数
    /// </summary>
    /// <param name="ptr">被移除题目的指针</param>
    public delegate void QuestionRemovedEventHandle(System.IntPtr ptr);//题目移除

    /// <summary>
    /// 所有的题目都被移除之后的回调函数
    /// </summary>
    public delegate void AllQuestionRemovedEventHandle();
}
