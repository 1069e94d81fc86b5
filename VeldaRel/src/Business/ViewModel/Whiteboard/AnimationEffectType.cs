namespace VeldaRel.Business.ViewModel.Whiteboard
{
    public enum AnimationEffectType
    {
        /// <summary>
        /// Values 0 and 1. Unlike DradarelAnimateEffectType, 0 here is a real effect rather than None.
        /// </summary>
        FadeIn = 0,
        FadeOut = 1
    }
}
