/*
 * Popup that offers to add or delete a watermark. Either button hides the popup first and then
 * raises NotifyWatermarkChanged, with delete=false for add and true for delete. The actual change
 * is left to the subscribers.
 */
using System.Windows;
using VeldaRel.Control;

namespace VeldaRel.Pages.RecordPlay
{
    /// <summary>
    /// WatermarkPop.xaml 的交互逻辑
    /// </summary>
    public partial class WatermarkPop
    {
        /// <summary>
        /// 初始化<see cref="WatermarkPop"/>类的新实例。
        /// </summary>
        public WatermarkPop()
        {
            InitializeComponent();
         }

        /// <summary>
        /// 添加水印
        /// </summary>
        private void OnAddWatermark(object sender, RoutedEventArgs e)
        {
            Hide();
            OnNotifyWatermarkChanged(false);
        }

        /// <summary>
        /// 删除水印
        /// </summary>
        private void OnDeleteWatermark(object sender, RoutedEventArgs e)
        {
            Hide();
            OnNotifyWatermarkChanged(true);
        }

        /// <summary>
        /// 通知水印发送改变
        /// </summary>
        public event NotifyWatermarkChangedEventHandle NotifyWatermarkChanged;

        /// <summary>
        /// 当发生<see cref="NotifyWatermarkChanged"/>事件时调用。
        /// </summary>
        /// <param name="delete">是否删除水印</param>
        protected virtual void OnNotifyWatermarkChanged(bool delete)
        {
            // Copied to a local so that the check and the call use the same handler list.
            var eh = NotifyWatermarkChanged;
            if (eh != null) eh(delete);
        }
    }
}
