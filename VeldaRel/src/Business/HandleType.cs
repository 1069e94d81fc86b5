/*
 * Three handling kinds: FirstLoad 0, Refresh 1, IncreaseLoad 2.
 */
namespace VeldaRel.Business
{
    public enum HandleType
    {
        FirstLoad, Refresh, IncreaseLoad
    }
}
