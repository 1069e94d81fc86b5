/*
 * A dialog that switches the service address to one of three preset URLs from SiteConst. Each
 * button handler passes its URL to SetUrl and then closes the dialog. Cancel closes it without
 * changing anything.
 */
using System;
using VeldaRel.Business.Http;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;

namespace VeldaRel.Views.Common.More
{
    /// <summary>
    /// ConfigServerUrlWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigServerUrlWindow
    {
        public ConfigServerUrlWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        public static void Show(System.Windows.Window owner)
        {
            try
            {
                var wnd = new ConfigServerUrlWindow
                {
                    Owner = owner
                };

                // ShowDialog is modal, so Show returns only after a preset is chosen or the dialog
                // is cancelled.
                wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                Log.LogHelper.WriteException(ex);
            }
        }

        private void OnSetPublicServerUrl(object sender, System.Windows.RoutedEventArgs e)
        {
            SetUrl(SiteConst.PublicServiceUrl);
            Close();
        }

        private void OnSetTestServerUrl(object sender, System.Windows.RoutedEventArgs e)
        {
            SetUrl(SiteConst.TestServiceUrl);
            Close();
        }

        private void OnSetDevelopServerUrl(object sender, System.Windows.RoutedEventArgs e)
        {
            SetUrl(SiteConst.DevelopServiceUrl);
            Close();
        }

        /// <summary>
        /// Writes the same URL to the stored user config and to the WebServer instance, so the two
        /// cannot disagree after a switch.
        /// </summary>
        private void SetUrl(string url)
        {
            UserConfigInfos.Instance().SetServerUrl(url);
            WebServer.Instance().SetServerUrl(url);
        }
    }
}
