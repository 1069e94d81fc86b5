/*
 * Callback that passes a course id and two boolean flags.
 */
namespace VeldaRel.Views.Common.Play
{
    public delegate void GobackEventHandle(int courseId, bool isWatchLog, bool isMarkComment);
}
