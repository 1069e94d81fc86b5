namespace VeldaRel.Bridger
{
    /// <summary>
    /// 新题目加入的回调函数
    /// </summary>
    /// <param name="ptr">新题目的指针</param>
    public delegate void QuestionAppendedEventHandle(System.IntPtr ptr);//题目加入
}
