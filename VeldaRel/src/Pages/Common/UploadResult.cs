/*
 * Holds three public fields, Suc, Moved and Guid, and has no behaviour.
 */
namespace VeldaRel.Pages.Common
{
    public class UploadResult
    {
        public bool Suc;
        public bool Moved;
        public string Guid;

        public UploadResult()
        {
        }
    }
}
