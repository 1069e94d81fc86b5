/*
 * Sub-activity kinds: None is 0, Question is 1.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelSubActivityType
    {
        DradarelSubActivityTypeNone,
        DradarelSubActivityTypeQuestion,
    }
}
