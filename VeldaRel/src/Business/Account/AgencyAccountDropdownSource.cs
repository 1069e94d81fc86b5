/*
 * Backs a dropdown of saved agency login accounts, filling an observable list of view models from
 * the agency account database and removing entries from both the database and that list when the
 * user deletes one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Account;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Account
{
    /// <summary>
    /// 历史机构登录帐号下拉列表数据源
    /// </summary>
    public class AgencyAccountDropdownSource : IDropdownSource
    {
        /// <summary>
        /// One collection is returned by every GetItems call, so removals made here by DeleteItem
        /// show in any view bound to it.
        /// </summary>
        readonly ObservableCollection<AccountLoginInfoViewModel> _items = new ObservableCollection<AccountLoginInfoViewModel>();

        /// <summary>
        /// 所有项
        /// </summary>
        /// <returns></returns>
        public System.Collections.IList GetItems()
        {
            // Each call appends the fetched rows to _items without clearing it first.
            var list = AgencyAccountDatabase.Instance().SelectAll(10);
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
        /// <param name="o"></param>
        public void DeleteItem(object o)
        {
            // Any object that is not an AccountLoginInfoViewModel, including null, is ignored.
            var item = o as AccountLoginInfoViewModel;
            if (item == null) return;

            // The database row is deleted by account name and the list entry by reference.
            AgencyAccountDatabase.Instance().Delete(item.Account);
            _items?.Remove(item);
        }
    }
}
