/*
 * Switches the web service address between three preset URLs taken from SiteConst. Each preset
 * button writes the chosen URL into the user config and also passes it to WebServer.SetServerUrl
 * before closing, so the stored setting and the live address change together. Cancel closes
 * without changing anything. Show opens the window modally over the given owner, and any exception
 * is toasted and logged rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// Interaction logic for ConfigServerUrlWindow.xaml
    /// </summary>
    public partial class ConfigServerUrlWindow
    {
        public ConfigServerUrlWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnResetServerUrl(object sender, RoutedEventArgs e)
        {
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public static void Show(Window owner)
        {
            try
            {
                var win = new ConfigServerUrlWindow { Owner = owner, };
                win.ShowDialog();
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
            }
        }

        private void ServerUrlTexbox_OnKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// The same constant goes to both calls, keeping the saved configuration and WebServer on
        /// one URL; the test and develop handlers below follow the same pattern with their own
        /// constants.
        /// </summary>
        private void OnSetPublicServerUrl(object sender, RoutedEventArgs e)
        {
            App.UserConfigInfos().SetServerUrl(SiteConst.PublicServiceUrl);
            WebServer.SetServerUrl(SiteConst.PublicServiceUrl);
            Close();
        }

        private void OnSetTestServerUrl(object sender, RoutedEventArgs e)
        {
            App.UserConfigInfos().SetServerUrl(SiteConst.TestServiceUrl);
            WebServer.SetServerUrl(SiteConst.TestServiceUrl);
            Close();
        }

        private void OnSetDevelopServerUrl(object sender, RoutedEventArgs e)
        {
            App.UserConfigInfos().SetServerUrl(SiteConst.DevelopServiceUrl);
            WebServer.SetServerUrl(SiteConst.DevelopServiceUrl);
            Close();
        }
    }
}
