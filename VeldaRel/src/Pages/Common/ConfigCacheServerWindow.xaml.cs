/*
 * Edits whether a cache server is used and what its IP address is. Show seeds the check box and
 * the address box from the caller's values, and checking or unchecking the box toggles whether the
 * address can be edited. OK validates the address only when the box is checked, then saves both
 * values through the user config and calls ConfigCacheServer before closing. Cancel closes without
 * saving.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// Interaction logic for ConfigCacheServerWindow.xaml
    /// </summary>
    public partial class ConfigCacheServerWindow
    {
        public ConfigCacheServerWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            var isUse = UseCheckBox.IsChecked == true;
            if (isUse)
            {
                // An invalid address keeps the window open. When the box is unchecked, the text is
                // saved as it is, without validation.
                if (!FunConst.ValidateIPAddress(CacheServerBox.Text))
                {
                    Toaster.Toast(this, "请输入合法的ip地址。");
                    return;
                }
            }
            // Saving comes before ConfigCacheServer so that the second call sees the values just
            // stored.
            App.UserConfigInfos().SaveCacheServerInfo(isUse, CacheServerBox.Text);
            App.UserConfigInfos().ConfigCacheServer();
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public static void Show(Window owner, bool isUseCacheServer, string cacheServer)
        {
            try
            {
                var win = new ConfigCacheServerWindow { Owner = owner };
                win.UseCheckBox.IsChecked = isUseCacheServer;
                // Set directly because assigning false to a box that is already unchecked raises
                // no Unchecked event, so the handler would not disable the address box.
                win.CacheServerBox.IsEnabled = isUseCacheServer;
                win.CacheServerBox.Text = cacheServer;
                win.ShowDialog();
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
            }
        }

        private void UseCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            CacheServerBox.IsEnabled = true;
        }

        private void UseCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            CacheServerBox.IsEnabled = false;
        }
    }
}
