/*
 * A single-method contract for passing a message string to an implementer.
 */
namespace VeldaRel.Pages.Guide
{
    public interface IInitEvent
    {
        void SetMsg(string msg);
    }
}
