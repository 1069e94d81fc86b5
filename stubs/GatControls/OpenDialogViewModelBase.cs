// Stand-in for Gat.Controls' OpenDialogViewModelBase (not served by any package registry): only the members VeldaRel uses.
namespace Gat.Controls
{
    public class OpenDialogViewModelBase
    {
        public const string ISO8601_DateFormat = "yyyy-MM-ddTHH:mm:ss";
    }
}
