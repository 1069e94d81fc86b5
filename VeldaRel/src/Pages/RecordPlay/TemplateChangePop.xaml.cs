/*
 * Shows a popup where the user picks a whiteboard template from four sources: empty, new, the
 * system list or the user list. Each pick hides the popup and raises WhiteboardTemplateChanged
 * with a WhiteboardTemplate whose Type names the source, with no other property set. The edit bar
 * switches the user list between single selection for picking and multiple selection for marking
 * deletions.
 */
namespace VeldaRel.Pages.RecordPlay
{
    using System.Windows;
    using System.Windows.Controls;

    using VeldaRel.Business.Enum;
    using VeldaRel.Component.Control;
    using VeldaRel.Component.NewEdit;
    using VeldaRel.Views.Common.Record;

    public partial class TemplateChangePop : PopUserControl
    {
        public event WhiteboardTemplateChangedEventHandle WhiteboardTemplateChanged;

        public TemplateChangePop()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Declared with new rather than override, so the bar is reset only when Show is called
        /// through a TemplateChangePop reference; a PopUserControl reference runs the base Show
        /// directly.
        /// </summary>
        public new void Show()
        {
            this.TemplatEditBar.Reset();
            base.Show();
        }

        private void OnSelectEmptyTemplate(object sender, RoutedEventArgs e)
        {
            this.Hide();
            WhiteboardTemplate template = new WhiteboardTemplate { Type = WhiteboardTemplateType.Empty };
            this.OnWhiteboardTemplateChanged(template);
        }

        private void OnNewTemplate(object sender, RoutedEventArgs e)
        {
            this.Hide();
            WhiteboardTemplate template = new WhiteboardTemplate { Type = WhiteboardTemplateType.New };
            this.OnWhiteboardTemplateChanged(template);
        }

        private void NewEditBar_OnEdit()
        {
            // Clearing the selection before switching to multiple mode means marking for deletion
            // starts with nothing chosen.
            this.UserTemplateListBox.SelectedIndex = -1;
            this.UserTemplateListBox.SelectionMode = SelectionMode.Multiple;
        }

        private void NewEditBar_OnFinish()
        {
            this.UserTemplateListBox.SelectedIndex = -1;
            this.UserTemplateListBox.SelectionMode = SelectionMode.Single;
        }

        private void NewEditBar_OnDelete()
        {
            this.UserTemplateListBox.SelectedIndex = -1;
            this.UserTemplateListBox.SelectionMode = SelectionMode.Single;

        }

        private void SystemTemplateListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.Hide();
            WhiteboardTemplate template = new WhiteboardTemplate { Type = WhiteboardTemplateType.System };
            this.OnWhiteboardTemplateChanged(template);
        }

        private void UserTemplateListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the bar is editing, a selection change only reports how many user templates
            // are marked instead of choosing one.
            if (this.TemplatEditBar.State == ToolbarState.Editing)
            {
                this.TemplatEditBar.WillDeleteCount = UserTemplateListBox.SelectedItems.Count;
            }
            else
            {
                this.Hide();
                WhiteboardTemplate template = new WhiteboardTemplate { Type = WhiteboardTemplateType.User };
                this.OnWhiteboardTemplateChanged(template);
            }
        }

        protected virtual void OnWhiteboardTemplateChanged(WhiteboardTemplate template)
        {
            // The local copy keeps the null check and the call on the same handler list even if a
            // subscriber detaches in between.
            WhiteboardTemplateChangedEventHandle handle = this.WhiteboardTemplateChanged;
            if (handle != null)
            {
                handle(template);
            }
        }
    }
}
