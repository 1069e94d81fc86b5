/*
 * Parameterless callback that carries no data for a delete.
 */
namespace VeldaRel.Component.NewEdit
{
    public delegate void DeleteEventHandle();
}
