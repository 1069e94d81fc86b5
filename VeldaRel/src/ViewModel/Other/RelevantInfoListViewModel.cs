using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Common.Other;
using VeldaRel.Utils.ImageLoad;
using VeldaRel.ViewModel.Course;
using VeldaRel.Views;

namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 课件的关联内容列表（文本、网址、微课、附件）
    /// </summary>
    public class RelevantInfoListViewModel : ViewModelBase
    {
        private readonly ObservableCollection<RelevantInfoItem> _items = new ObservableCollection<RelevantInfoItem>();
        private bool _isLocal;
        private bool _isItemsEditing;
        private DradarelClientType _courseUserType;

        public ObservableCollection<RelevantInfoItem> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// 本地课件的关联内容可编辑，云端的只读
        /// </summary>
        public bool IsLocal
        {
            get { return _isLocal; }
        }

        /// <summary>
        /// 列表处于编辑状态
        /// </summary>
        public bool IsItemsEditing
        {
            get { return _isItemsEditing; }
        }

        public DradarelClientType CourseUserType
        {
            get { return _courseUserType; }
        }

        /// <summary>
        /// The flags have no public setters; these methods set them and raise the change
        /// notifications.
        /// </summary>
        public void SetIsLocal(bool isLocal)
        {
            _isLocal = isLocal;
            OnPropertyChanged(() => IsLocal);
        }

        public void SetItemsEditing(bool editing)
        {
            _isItemsEditing = editing;
            OnPropertyChanged(() => IsItemsEditing);
        }

        public void SetCourseUserType(DradarelClientType userType)
        {
            _courseUserType = userType;
            OnPropertyChanged(() => CourseUserType);
        }

        /// <summary>
        /// 添加关联内容文件中的全部项，微课项开始加载缩略图
        /// </summary>
        public void Add(DradarelCourseExtInfo info)
        {
            if (info == null) return;

            // Items are read by index from 0 to Count()-1 and keep that order in Items.
            var count = info.Count();
            for (var i = 0; i < count; i++)
            {
                var extItem = info.Item(i);
                var item = new RelevantInfoItem { Type = extItem.Type(), Name = extItem.Name() };
                // Kinds not listed here keep only Type and Name.
                switch (item.Type)
                {
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeText:
                        item.Content = extItem.Text();
                        break;
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl:
                        item.Content = extItem.Url();
                        break;
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeCourse:
                        item.LocationType = extItem.CourseLocationType();
                        item.Guid = extItem.CourseGuid();
                        // The course id is narrowed to int.
                        item.Id = (int)extItem.CourseId();
                        item.CourseContentType = extItem.CourseContentType();
                        // 作业单没有缩略图网址，用本地图片
                        if (item.CourseContentType == DradarelCourseContentType.Homework)
                        {
                            item.ImageTask.ImgUrl = string.Empty;
                            item.ImageTask.IsLocalPicture = true;
                            item.ImageTask.Type = ThumbnailType.HomeWork;
                        }
                        else
                        {
                            item.ImageTask.ImgUrl = extItem.CourseThumbnailUrl();
                            item.ImageTask.IsLocalPicture = false;
                            item.ImageTask.Type = ThumbnailType.Course;
                        }
                        // Runs for both branches; a homework item loads its local picture, not a
                        // URL.
                        ImageLoader.LoadImage(item.ImageTask);
                        break;
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeAttatchment:
                        // For attachments the attachment name replaces the generic item name.
                        item.Name = extItem.AttatchmentName();
                        item.ExtName = extItem.AttatchmentExtName();
                        item.Md5 = extItem.AttatchmentMd5();
                        // Plain concatenation with no separator added, so any dot must already be
                        // part of ExtName.
                        item.Content = item.Name + item.ExtName;
                        break;
                }
                _items.Add(item);
            }
        }

        /// <summary>
        /// 添加文本或网址
        /// </summary>
        public void Add(DradarelCourseExtItemType type, string name, string content)
        {
            _items.Add(new RelevantInfoItem { Type = type, Name = name, Content = content });
        }

        /// <summary>
        /// 添加附件
        /// </summary>
        public void Add(string fileName, string md5, string extName)
        {
            _items.Add(new RelevantInfoItem
            {
                Type = DradarelCourseExtItemType.DradarelCourseExtItemTypeAttatchment,
                Name = fileName,
                Md5 = md5,
                ExtName = extName,
                Content = fileName + extName
            });
        }

        /// <summary>
        /// 添加微课
        /// </summary>
        public void Add(CourseInfosViewModel courseInfo, DradarelCourseLocationType locationType)
        {
            // The ImageTask is taken from courseInfo, and no new image load is started here.
            _items.Add(new RelevantInfoItem
            {
                Type = DradarelCourseExtItemType.DradarelCourseExtItemTypeCourse,
                Name = courseInfo.Name,
                Id = courseInfo.Id,
                Guid = courseInfo.Guid,
                CourseContentType = courseInfo.CourseContentType,
                ImageTask = courseInfo.ImageTask,
                LocationType = locationType
            });
        }

        /// <summary>
        /// Items that are not in the list are passed over; nothing is thrown.
        /// </summary>
        public void Remove(IList<RelevantInfoItem> items)
        {
            foreach (var item in items)
            {
                _items.Remove(item);
            }
        }

        public void Reset()
        {
            _items.Clear();
        }
    }
}
