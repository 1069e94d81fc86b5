namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// A manager's list changed (append, remove or reorder). Also the native callback form.
    /// </summary>
    public delegate void SequenceChangedEventHandle();
}
