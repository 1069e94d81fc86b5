/*
 * Three choices: SaveAs 0, Cover 1, Cancel 2.
 */
namespace VeldaRel.Pages.Common
{
    public enum CoverType
    {
        SaveAs,
        Cover,
        Cancel
    }
}
