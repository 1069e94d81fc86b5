/*
 * Holds a paged list of classes, each with its own list of people, for binding to a view. Add
 * converts each class model and its people into item view models, appends them and advances the
 * page index. The two Remove overloads delete a whole class or one person inside a class. Reset
 * empties the list and restarts paging.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.ViewModel.Ne
{
    public class NePersonClassListViewModel : BasePageList
    {
        /// <summary>
        /// Created once and filled in place, so views bound to Items see each Add, Remove and
        /// Reset.
        /// </summary>
        private ObservableCollection<NePersonClassListItemViewModel> _items = new ObservableCollection<NePersonClassListItemViewModel>();

        public ObservableCollection<NePersonClassListItemViewModel> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                OnPropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Every call appends one page and raises the page index by one, even when the list is
        /// empty.
        /// </summary>
        public void Add(IList<NePersonClassListModel> list)
        {
            foreach (var item in list)
            {
                var vm = NEPersonClassListModel2NEPersonClassListItemViewModel(item);
                Items.Add(vm);
            }
            _pageIndex++;
        }

        private NePersonClassListItemViewModel NEPersonClassListModel2NEPersonClassListItemViewModel(NePersonClassListModel model)
        {
            NePersonClassListItemViewModel neVm = new NePersonClassListItemViewModel()
                {
                    ClassId = model.ClassId,
                    ClassName = model.ClassName,
                    GroupId = model.GroupId,
                    NeSign = model.NESign,
                    
                };
            // Each person gets the owning class id, and IsTeacher is true only when UserType
            // equals 1.
            foreach (var v in model.PersonList.Select(p => new NePresonListItemViewModel()
                {
                    AccId = p.AccId,
                    Account = p.Account,
                    AccountId = p.AccountId,
                    ClassId = model.ClassId,
                    NickName = p.NickName,
                    IsTeacher = p.UserType == 1
                }))
            {
                neVm.Items.Add(v);           
            }
            return neVm;
        }

        public  void Remove(int classId)
        {          
            // Only the first class with a matching id is removed; the break ends the loop right
            // after the removal, so the modified collection is not enumerated further.
            foreach (NePersonClassListItemViewModel ne in Items)
            {
                if (ne.ClassId == classId)
                {
                    Items.Remove(ne);
                    break;
                }
            }
        }

        /// <summary>
        /// Every class with the given id is checked, and in each of them only the first person with
        /// the account id is removed.
        /// </summary>
        public void Remove(int classId,int accountId)
        {
            foreach (var ne in Items)
            {
                if (ne.ClassId != classId) continue;
                foreach (NePresonListItemViewModel pe in ne.Items)
                {
                    if (pe.AccountId != accountId) continue;
                    ne.Items.Remove(pe);
                    break;
                }
            }
        }


        /// <summary>
        /// Clears the existing collection rather than replacing it, so bindings to Items stay
        /// attached.
        /// </summary>
        public new void Reset()
        {
            if (_items!=null)
            _items.Clear();
            _pageIndex = 0;
        }


    }

}
