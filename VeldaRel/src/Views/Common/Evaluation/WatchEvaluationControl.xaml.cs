/*
 * Hosts the comment record list in a panel that reports when the user is finished. Config passes
 * the course id to the embedded record control, which starts loading at once, and the cancel
 * button raises Complete for the panel's host.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VeldaRel.Views.Common.Evaluation
{
    /// <summary>
    /// 查看评价记录控件（非独有模式）
    /// </summary>
    public partial class WatchEvaluationControl //查看评价（非独有模式）
    {
        public WatchEvaluationControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 点击取消
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            OnComplete();
        }
        #region 完成事件
        /// <summary>
        /// 完成事件
        /// </summary>
        public event Notice.CompleteEventHandle Complete;
        /// <summary>
        /// 触发完成事件
        /// </summary>
        protected virtual void OnComplete()
        {
            // The null check lets cancel run without error when nothing is subscribed.
            if (Complete != null)
                Complete();
        }
        #endregion
        /// <summary>
        /// 配置课程Id
        /// </summary>
        public void Config(int courseId, int classId)
        {
            RecordControl.Config(courseId);
        }
    }
}
