/*
 * Three load kinds: FirstLoad is 0, the default, then Refresh 1 and IncreaseLoad 2.
 */
namespace VeldaRel.Business.Cmd
{
    public enum HandleType
    {
        FirstLoad = 0,
        Refresh,
        IncreaseLoad
    }
}
