/*
 * Shows a popup that lists up to 10 saved records from one of three local stores: login accounts,
 * agency codes or agency accounts, picked by the DropDataType given to Show(type). Each store's
 * rows are copied into an ObservableCollection of AccountLoginInfoViewModel bound to
 * AccountListBox; an agency code goes into the Account property, with no password. _type is
 * remembered, so Type() can report it and the delete button in each row knows which store to
 * delete from. A delete removes the record from its store by its Account value and drops the row
 * from the bound collection, so the list updates in place. Hide clears ItemsSource, so the next
 * Show loads fresh data.
 */
using VeldaRel.Business.ViewModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Common = VeldaRel.Common;

namespace VeldaRel.Pages.Login
{
    /// <summary>
    /// 下拉列表弹出层用户控件
    /// </summary>
    public partial class DropdownListPopup
    {
        /// <summary>
        /// 列表数据类型
        /// </summary>
        private Common.DropDataType _type = Common.DropDataType.Account;

        /// <summary>
        /// 初始化
        /// </summary>
        public DropdownListPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 获取列表数据类型
        /// </summary>
        /// <returns>列表数据类型</returns>
        public Common.DropDataType Type()
        {
            return _type;
        }

        /// <summary>
        /// 显示弹出层，并设置数据类型
        /// </summary>
        /// <param name="type">数据类型</param>
        public void Show(Common.DropDataType type)
        {
            // _type is set before loading, so later deletes go to the same store the list came
            // from.
            _type = type;
            // A type outside the three cases loads nothing new and leaves ItemsSource as it was.
            switch (_type)
            {
                case Common.DropDataType.Account:
                    SelectAccountData();
                    break;

                case Common.DropDataType.AgencyCode:
                    SelectAgencyCodeData();
                    break;

                case Common.DropDataType.AgencyAccount:
                    SelectAgencyAccountData();
                    break;
            }

            // Calls the inherited Show with no arguments, which displays the popup after the list
            // is filled.
            Show();
        }

        /// <summary>
        /// 关闭弹出层，并清除列表数据
        /// </summary>
        public new void Hide()
        {
            // Dropping the list here makes every Show reread the store, so deletes and new saves
            // show up.
            AccountListBox.ItemsSource = null;
            base.Hide();
        }

        /// <summary>
        /// 查询VeldaRel账号数据
        /// </summary>
        private void SelectAccountData()
        {
            // 读取记录
            var ds = App.AccountDatabase().SelectAll(10);

            // An ObservableCollection is used so that the Remove in the delete methods updates the
            // list box without a reload.
            var ds2 = new ObservableCollection<AccountLoginInfoViewModel>();
            foreach (var item in ds)
            {
                ds2.Add(new AccountLoginInfoViewModel
                {
                    Account = item.Account,
                    Password = item.Password,
                    Id = item.Id
                });
            }

            AccountListBox.ItemsSource = ds2;
            // With at least one row, the list scrolls back to the first record; with none, there
            // is nothing to scroll to.
            if (ds.Count > 0)
            {
                AccountListBox.ScrollIntoView(ds2[0]);
            }
        }

        /// <summary>
        /// 查询代理商编号数据
        /// </summary>
        private void SelectAgencyCodeData()
        {
            var ds = App.AgencyCodeDatabase().SelectAll(10);
            var ds2 = new ObservableCollection<AccountLoginInfoViewModel>();
            foreach (var item in ds)
            {
                ds2.Add(new AccountLoginInfoViewModel
                {
                    Account = item.Code,
                    Id = item.Id
                });
            }

            AccountListBox.ItemsSource = ds2;
            if (ds.Count > 0)
            {
                AccountListBox.ScrollIntoView(ds2[0]);
            }
        }

        /// <summary>
        /// 查询代理商账户数据
        /// </summary>
        private void SelectAgencyAccountData()
        {
            // 读取记录
            var ds = App.AgencyAccountDatabase().SelectAll(10);

            var ds2 = new ObservableCollection<AccountLoginInfoViewModel>();
            foreach (var item in ds)
            {
                ds2.Add(new AccountLoginInfoViewModel
                {
                    Account = item.Account,
                    Password = item.Password,
                    Id = item.Id
                });
            }

            AccountListBox.ItemsSource = ds2;
            if (ds.Count > 0)
            {
                AccountListBox.ScrollIntoView(ds2[0]);
            }
        }

        /// <summary>
        /// 删除一条记录，按钮事件处理
        /// </summary>
        /// <param name="sender">事件提交者</param>
        /// <param name="e">事件参数</param>
        private void OnDeleteAccountRecord(object sender, RoutedEventArgs e)
        {
            // Each row's delete button carries its view model in Tag; a null Tag is ignored.
            var info = (AccountLoginInfoViewModel)((Button)sender).Tag;
            if (info == null)
            {
                return;
            }

            switch (_type)
            {
                case Common.DropDataType.Account:
                    RemoveAccountData(info);
                    break;

                case Common.DropDataType.AgencyCode:
                    RemoveAgencyCodeData(info);
                    break;

                case Common.DropDataType.AgencyAccount:
                    RemoveAgencyAccountData(info);
                    break;
            }
        }

        /// <summary>
        /// 删除VeldaRel账号数据库记录
        /// </summary>
        /// <param name="info">需要删除的VeldaRel账号实体</param>
        private void RemoveAccountData(AccountLoginInfoViewModel info)
        {
            // The store record is deleted by its Account string, not by Id, and then the same
            // object is removed from the bound list.
            App.AccountDatabase().Delete(info.Account);

            // The cast relies on ItemsSource still being the collection set by SelectAccountData
            // while the popup is shown.
            var ds = (ObservableCollection<AccountLoginInfoViewModel>)AccountListBox.ItemsSource;
            ds.Remove(info);
        }

        /// <summary>
        /// 删除代理商编号数据库记录
        /// </summary>
        /// <param name="info">需要删除的代理商编号实体</param>
        private void RemoveAgencyCodeData(AccountLoginInfoViewModel info)
        {
            // For agency codes the Account property holds the code, so the code is the delete key.
            App.AgencyCodeDatabase().Delete(info.Account);

            var ds = (ObservableCollection<AccountLoginInfoViewModel>)AccountListBox.ItemsSource;
            ds.Remove(info);
        }

        /// <summary>
        /// 删除代理商账户数据库记录
        /// </summary>
        /// <param name="info">需要删除的代理商账户实体</param>
        private void RemoveAgencyAccountData(AccountLoginInfoViewModel info)
        {
            // Same pattern as the other stores: delete from the store by Account, then remove the
            // row from the list.
            App.AgencyAccountDatabase().Delete(info.Account);

            var ds = (ObservableCollection<AccountLoginInfoViewModel>)AccountListBox.ItemsSource;
            ds.Remove(info);
        }
    }
}
