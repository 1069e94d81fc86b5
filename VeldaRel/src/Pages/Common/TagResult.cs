/*
 * Pairs a success flag with a tag string.
 */
namespace VeldaRel.Pages.Common
{
    public class TagResult
    {
        public bool Suc;
        public string Tag;
    }
}
