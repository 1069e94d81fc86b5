/*
 * Keeps a pageable list of class entries for display: each page of ClassListModel records is
 * mapped to ClassItemInfos, each item's thumbnail load is started, the item is appended to Items,
 * and the inherited page counter advances. Reset empties the list and returns the counter to zero
 * so paging starts over.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VeldaRel.Business.Model;
using VeldaRel.Common.Const;
using VeldaRel.Utils.ImageLoad;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.ViewModel.Class
{
    public class ClassListViewModel : BasePageList
    {
        private ObservableCollection<ClassItemInfos> _items = new ObservableCollection<ClassItemInfos>();

        public ObservableCollection<ClassItemInfos> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                // Raised only when the whole collection is replaced; adding items raises the
                // collection's own change events instead.
                OnPropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// 添加班级列表数据
        /// </summary>
        /// <param name="list">列表数据</param>
        public void AddClassList(IList<ClassListModel> list, int days = 0)
        {
            // A null or empty page returns before _pageIndex is incremented, so the counter does
            // not advance for it.
            if (list == null || list.Count == 0)
            {
                return;
            }
            // The same days value becomes TrialDays for every item in this page.
            foreach (var item in list.Select(t => new ClassItemInfos
           {   Id = t.Id,
               Count = t.HeadCount, 
               Name = t.Name, 
               ClassType = t.ClassTypeCode, 
               TrialDays = days, 
               Editable = t.Editable,
               SchoolName = t.SchoolName,
               ImageTask = new ImageTask
               {
                   ImgUrl = t.PicUrl,
                   Type = ThumbnailType.Class,
                   Image = SiteConst.ClassDefaultPicture
               }
           }))
            {
                // Each ImageTask starts with the class default picture as its image until the load
                // uses PicUrl.
                ImageLoader.LoadImage(item.ImageTask);
                Items.Add(item);
            }
            ++_pageIndex;
        }

        public void Reset()
        {
            // Clears in place instead of assigning a new collection, so no Items change
            // notification is raised.
            if (_items != null)
                _items.Clear();
            _pageIndex = 0;
        }
    }
}
