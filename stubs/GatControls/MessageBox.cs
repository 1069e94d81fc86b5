// Stand-in for Gat.Controls' MessageBox (not served by any package registry): VeldaRel only names it in a using alias.
namespace Gat.Controls
{
    public static class MessageBox
    {
    }
}
