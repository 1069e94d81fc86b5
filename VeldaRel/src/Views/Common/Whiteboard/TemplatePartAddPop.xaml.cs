using System.Windows;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Component.Control;
using VeldaRel.Views.Common.Record;

namespace VeldaRel.Views.Common.Whiteboard
{
    /// <summary>
    /// 添加模板部件(片头/片中/片尾)；已有的部件不能再添加。
    /// </summary>
    public partial class TemplatePartAddPop : PopUserControl
    {
        public TemplatePartAddPop()
        {
            InitializeComponent();
        }

        public event AddTemplatePartEventHandle AddTemplatePart;

        protected virtual void OnAddTemplatePart(DradarelWhiteboardPageType type)
        {
            AddTemplatePartEventHandle handle = AddTemplatePart;
            if (handle != null) handle(type);
        }

        public void Show(bool hasHead, bool hasMid, bool hasTail)
        {
            // Parts that already exist are disabled, so the popup never offers a part the
            // whiteboard already has.
            HeadButton.IsEnabled = !hasHead;
            MidButton.IsEnabled = !hasMid;
            TailButton.IsEnabled = !hasTail;
            Show();
        }

        private void OnAddHead(object sender, RoutedEventArgs e)
        {
            // The popup hides before the handler runs.
            Hide();
            OnAddTemplatePart(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead);
        }

        private void OnAddMid(object sender, RoutedEventArgs e)
        {
            Hide();
            OnAddTemplatePart(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateMid);
        }

        private void OnAddTail(object sender, RoutedEventArgs e)
        {
            Hide();
            OnAddTemplatePart(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateTail);
        }
    }
}
