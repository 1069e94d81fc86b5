/*
 * Exit kinds numbered 0 to 2; None is the default.
 */
namespace VeldaRel.Common
{
    public enum ExitType
    {
        None,

        UpdateExit,

        ForceExit
    }
}
