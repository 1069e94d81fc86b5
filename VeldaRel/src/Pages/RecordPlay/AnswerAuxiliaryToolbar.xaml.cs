/*
 * Passes a pen color through to the toolbar's PenColorSelector, which is created by
 * InitializeComponent in the constructor.
 */
using System.Windows.Controls;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Pages.RecordPlay
{
    public partial class AnswerAuxiliaryToolbar
    {
        public AnswerAuxiliaryToolbar()
        {
            this.InitializeComponent();
        }

        public void ConfigPenColor(DradarelPenColor penColor)
        {
            this.PenColorSelector.ConfigPenColor(penColor);
        }
    }
}
