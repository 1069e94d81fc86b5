/*
 * Modal dialog that asks whether to delete, replace or keep the watermark and returns the choice
 * as an int. Show sets the result to -1 before ShowDialog, so closing the window any way other
 * than the two action buttons yields -1. The delete and change buttons store 0 and 1 and then
 * close.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.RecordPlay
{
    /// <summary>
    /// WatermarkManageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WatermarkManageWindow
    {
        private int _suc;

        /// <summary>
        /// 初始化<see cref="WatermarkManageWindow"/>类的新实例。
        /// </summary>
        public WatermarkManageWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 删除水印
        /// </summary>
        private void OnDeleteWatermark(object sender, RoutedEventArgs e)
        {
            _suc = 0;
            Close();
        }

        /// <summary>
        /// 更换水印
        /// </summary>
        private void OnChangeWatermark(object sender, RoutedEventArgs e)
        {
            _suc = 1;
            Close();
        }

        /// <summary>
        /// 展示
        /// </summary>
        /// <returns>-1取消 0删除 1替换</returns>
        public static int Show()
        {
            try
            {
                var window = new WatermarkManageWindow { Owner = Application.Current.MainWindow };
                // Set before showing so that a close through the window frame still reads as
                // cancel.
                window._suc = -1;
                window.ShowDialog();
                return window._suc;
            }
            catch (Exception e)
            {
                // On failure the error is toasted and logged, and 0 is returned, the same code the
                // delete button gives.
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
                return 0;
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _suc = -1;
            Close();
        }
    }
}
