/*
 * Callback that passes a WPF Key value.
 */
using System.Windows.Input;
namespace VeldaRel.Utils.Hook
{
    public delegate void KeyEventHandle(Key key);
}
