/*
 * Callback that passes the newly chosen BackgroundPattern value.
 */
using VeldaRel.Common.Const;
namespace VeldaRel.Views.Common.Record
{
    public delegate void BackgroundPatternChangedEventHandle(BackgroundPattern pattern);
}
