// Stand-in for Telerik's RadRadioButton (not served by any package registry): a WPF RadioButton, which offers all the members VeldaRel uses.
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadRadioButton : RadioButton
    {
    }
}
