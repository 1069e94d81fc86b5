using System.Collections.ObjectModel;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Account
{
    /// <summary>
    /// 历史机构代码下拉列表数据源：代码放在Account中，LoginPage选中后填入机构代码框
    /// </summary>
    public class AgencyCodeDropdownSource : IDropdownSource
    {
        readonly ObservableCollection<AccountLoginInfoViewModel> _items = new ObservableCollection<AccountLoginInfoViewModel>();

        /// <summary>
        /// 所有项
        /// </summary>
        public System.Collections.IList GetItems()
        {
            // Asks the store for 10 codes. The field collection itself is returned, so removals in
            // DeleteItem show in the bound list.
            var list = AgencyCodeDatabase.Instance().SelectAll(10);
            foreach (var item in list)
            {
                _items.Add(new AccountLoginInfoViewModel
                {
                    Account = item.Code,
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
            // Items of any other type are ignored. The row is deleted by the code held in Account
            // before the view list changes.
            var item = o as AccountLoginInfoViewModel;
            if (item == null) return;

            AgencyCodeDatabase.Instance().Delete(item.Account);
            _items.Remove(item);
        }
    }
}
