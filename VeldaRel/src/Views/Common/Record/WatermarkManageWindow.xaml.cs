/*
 * A modal dialog owned by the main window turns a button into a code. Show returns 1 for change, 0
 * for delete and -1 for cancel. It also returns 0 when creating or showing the window throws,
 * after a toast and a log entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.Record
{
    public partial class WatermarkManageWindow
    {
        private int _suc;
        public WatermarkManageWindow()
        {
            InitializeComponent();
        }

        private void OnDeleteWatermark(object sender, RoutedEventArgs e)
        {
            _suc = 0;
            Close();
        }

        private void OnChangeWatermark(object sender, RoutedEventArgs e)
        {
            _suc = 1;
            Close();
        }

        public static int Show()
        {
            try
            {
                var win = new WatermarkManageWindow { Owner = Application.Current.MainWindow };
                // Preset so closing the window without a button reads as cancel.
                win._suc = -1;
                win.ShowDialog();
                return win._suc;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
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
