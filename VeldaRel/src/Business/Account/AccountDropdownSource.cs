using System.Collections.ObjectModel;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Account
{
    /// <summary>
    /// 历史登录帐号下拉列表数据源
    /// </summary>
    public class AccountDropdownSource : IDropdownSource
    {
        readonly ObservableCollection<AccountLoginInfoViewModel> _items = new ObservableCollection<AccountLoginInfoViewModel>();

        /// <summary>
        /// 所有项
        /// </summary>
        public System.Collections.IList GetItems()
        {
            // Asks the store for 10 entries. The field collection itself is returned, so removals
            // in DeleteItem show in the bound list.
            var list = UserAccountDatabase.Instance().SelectAll(10);
            foreach (var item in list)
            {
                _items.Add(new AccountLoginInfoViewModel
                {
                    Account = item.Account,
                    Password = item.Password,
                    Id = item.Id
                });
            }
            return _items;
        }

        /// <summary>
        /// 删除项
        /// </summary>
        public void DeleteItem(object o)
        {
            // Items of any other type are ignored. The row is deleted by its account text before
            // the view list changes.
            var item = o as AccountLoginInfoViewModel;
            if (item == null) return;

            UserAccountDatabase.Instance().Delete(item.Account);
            _items.Remove(item);
        }
    }
}
