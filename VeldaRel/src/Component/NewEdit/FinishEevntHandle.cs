/*
 * Parameterless callback that is raised without any data.
 */
namespace VeldaRel.Component.NewEdit
{
    public delegate void FinishEevntHandle();
}
