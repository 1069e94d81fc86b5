using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Views.Common.Record;

namespace VeldaRel.Views.Common.Whiteboard
{
    /// <summary>
    /// 选择白板模板：系统模板、我的模板、新建或空白；返回时给出 null。
    /// 勾选“编辑”时点我的模板是打开编辑。
    /// </summary>
    public partial class TemplateChangeControl : UserControl
    {
        public event WhiteboardTemplateChangedEventHandle WhiteboardTemplateChanged;

        public TemplateChangeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null template means the user went back without choosing.
        /// </summary>
        protected virtual void OnWhiteboardTemplateChanged(WhiteboardTemplate? template)
        {
            WhiteboardTemplateChangedEventHandle handle = WhiteboardTemplateChanged;
            if (handle != null) handle(template);
        }

        /// <summary>
        /// 每次打开时重新列出两组模板。
        /// </summary>
        public void Config()
        {
            // Edit mode is switched off each time the control opens.
            EditCheckBox.IsChecked = false;
            Fill(SystemTemplateListBox, App.SystemTemplateManager());
            Fill(UserTemplateListBox, App.UserTemplateManager());
        }

        private static void Fill(ListBox listBox, DradarelWhiteboardTemplateManager manager)
        {
            // Clearing the items also clears the selection, which raises SelectionChanged with no
            // item. The selection handlers return on null.
            listBox.Items.Clear();
            var count = manager.ItemCount();
            for (var i = 0; i < count; i++)
            {
                var template = manager.Item(i);
                // Null templates are skipped, so list positions can differ from manager indices.
                if (template == null) continue;
                // Tag carries the template to the selection handlers.
                listBox.Items.Add(new ListBoxItem
                {
                    Tag = template,
                    Content = new Image { Width = 160, Source = BitmapImageLoader.Create(template.ThumbnailFilename()) }
                });
            }
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            OnWhiteboardTemplateChanged(null);
        }

        private void OnNewTemplate(object sender, RoutedEventArgs e)
        {
            OnWhiteboardTemplateChanged(new WhiteboardTemplate { Type = WhiteboardTemplateType.New });
        }

        private void OnSelectEmptyTemplate(object sender, RoutedEventArgs e)
        {
            OnWhiteboardTemplateChanged(new WhiteboardTemplate { Type = WhiteboardTemplateType.Empty });
        }

        private void SystemTemplateListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = SystemTemplateListBox.SelectedItem as ListBoxItem;
            if (item == null) return;
            OnWhiteboardTemplateChanged(new WhiteboardTemplate { Type = WhiteboardTemplateType.System, Temp = (DradarelWhiteboardTemplate)item.Tag });
        }

        private void UserTemplateListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing the item that is already selected raises no event until Config refills the
            // list.
            var item = UserTemplateListBox.SelectedItem as ListBoxItem;
            if (item == null) return;
            // The check box is read at the moment of selection.
            var type = EditCheckBox.IsChecked == true ? WhiteboardTemplateType.Edit : WhiteboardTemplateType.User;
            OnWhiteboardTemplateChanged(new WhiteboardTemplate { Type = type, Temp = (DradarelWhiteboardTemplate)item.Tag });
        }
    }
}
