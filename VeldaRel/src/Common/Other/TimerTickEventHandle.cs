namespace VeldaRel.Common.Other
{
    /// <summary>
    /// 定时器事件
    /// </summary>
    /// <returns>如果为false，则自动终止定时器</returns>
    public delegate bool TimerTickEventHandle();
}
