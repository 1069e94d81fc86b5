/*
 * Parameterless completion callback with no data.
 */
namespace VeldaRel.Views.Common.Notice
{
    public delegate void CompleteEventHandle();
}
