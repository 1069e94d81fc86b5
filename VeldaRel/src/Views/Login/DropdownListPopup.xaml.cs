/*
 * Shows a popup list of items supplied by an IDropdownSource, scrolled to its first item, and
 * routes each row's delete button back to that same source. Hide detaches the list, so the next
 * Show binds fresh items.
 */
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.Account;
using VeldaRel.Component.Control;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Views.Login
{
    /// <summary>
    /// DropdownListPopup.xaml 的交互逻辑
    /// </summary>
    public partial class DropdownListPopup : PopUserControl
    {
        private IDropdownSource _source;

        public DropdownListPopup()
        {
            InitializeComponent();
        }

        public void Show(IDropdownSource source)
        {
            _source = source;
            var items = _source.GetItems();
            AccountListBox.ItemsSource = items;
            if (items.Count > 0)
            {
                AccountListBox.ScrollIntoView(items[0]);
            }
            Show();
        }

        public new void Hide()
        {
            AccountListBox.ItemsSource = null;
            base.Hide();
        }

        private void OnDeleteAccountRecord(object sender, RoutedEventArgs e)
        {
            // Each row's delete button carries its view model in Tag. A null Tag ends the click
            // without deleting.
            AccountLoginInfoViewModel vm = (AccountLoginInfoViewModel) ((Button) sender).Tag;
            if (vm == null)
                return;
            _source?.DeleteItem(vm);
        }
    }
}
