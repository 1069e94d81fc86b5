/*
 * Lets the user turn a cache server on or off and enter its IP address in a modal dialog that can
 * be dragged. The static Show opens the dialog filled in from the caller's values. The checkbox
 * handlers keep the address box enabled only while the box is ticked. OnOk checks the address only
 * when the server is in use, then saves and applies it through the CacheServerConfig singleton.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.More
{
    /// <summary>
    /// ConfigCacheServerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigCacheServerWindow
    {
        public ConfigCacheServerWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DragMove needs the left mouse button to be down, and this event guarantees that.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        
        private void OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            
            // IsChecked is a nullable bool, so an indeterminate (null) state counts as not in use.
            var isUse = UseCheckBox.IsChecked == true;
            if (isUse)
            {
                if (!FunConst.ValidateIpAddress(CacheServerBox.Text))
                {
                    Toaster.Toast(this, "请输入合法的ip地址。");
                    return;
                }
            }

            // When the server is unused, the text is saved as it is, with no check. Set runs after
            // the save on the same instance, and the dialog closes only after both calls return.
            CacheServerConfig.Instance().SaveCacheServerInfo(isUse, CacheServerBox.Text);
            CacheServerConfig.Instance().Set();
            
            Close();
        }
        private void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        public static void Show(System.Windows.Window owner, bool isUseCacheServer, string cacheServer)
        {
            try
            {
                // The initializer sets the box's enabled state directly, so it matches
                // isUseCacheServer from the start and does not rely on the checkbox handlers.
                var wnd = new ConfigCacheServerWindow
                {
                    Owner = owner,
                    UseCheckBox =
                    {
                        IsChecked = isUseCacheServer
                    },
                    CacheServerBox =
                    {
                        IsEnabled = isUseCacheServer,
                        Text = cacheServer
                    }
                };
                wnd.ShowDialog();

                
            }
            catch (Exception ex)
            {
                // Any exception from building or showing the dialog is shown as a toast with no
                // owner and then logged, so it never reaches the caller.
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
        }

        private void UseCheckBox_OnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CacheServerBox.IsEnabled = true;
        }

        private void UseCheckBox_OnUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CacheServerBox.IsEnabled = false;
        }
    }
}
