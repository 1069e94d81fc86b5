/*
 * Shows the courses of a DradarelCourseManager as CourseInfosViewModel items in a paged list. Init
 * subscribes to the manager's events; the handlers move onto the application dispatcher and then
 * add, remove or clear items. Search decides which manager feeds the list: with no key and no
 * content type the main manager is used, otherwise a fresh search manager is filled through
 * Filter. GetCourse pages through the current manager newest-first. _index counts the items
 * loaded: it grows on each add, shrinks on each removal, and returns to zero on clear or Reset.
 */
using System.Collections.Generic;
using VeldaRel.Business.ViewModel;
using VeldaRel.ImageLoad;
using VeldaRel.Log;
using VeldaRel.Luna;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using VeldaRel.Common;

namespace VeldaRel.Bridger
{
    public class LocalCourseListViewModel : BaseCourseListViewModel
    {
        #region FIELD

        /// <summary>
        /// Stays Guest until Init runs. Teacher selects the teacher template and sets IsTeacher in
        /// AddCourse.
        /// </summary>
        private DradarelClientType _userType = DradarelClientType.Guest;
        private DradarelCourseManager _manager;
        /// <summary>
        /// Holds the results of the latest filter. It shares the main manager's question library
        /// and is created with isOwn false, so disposing it leaves that library alone.
        /// </summary>
        private DradarelCourseManager _searchManager;
        private string _key;
        private DradarelCourseContentType _type;
        /// <summary>
        /// Number of items added through AddCourse minus removals; exposed through Index.
        /// </summary>
        private int _index;

        #endregion

        /// <summary>
        /// Unsubscribes all four handlers before dropping the reference, so the manager stops
        /// calling into this view model.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
            if (_manager != null)
            {
                _manager.CourseAppended -= CourseManager_CourseAppended;
                _manager.CourseRemoved -= CourseManager_CourseRemoved;
                _manager.AllCourseRemoved -= CourseManager_AllCourseRemoved;
                _manager.SequenceChanged -= OnInnerSequenceChanged;
                _manager = null;
            }
            _searchManager = null;
        }

        /// <summary>
        /// A null manager is accepted: no events are wired, and Search returns at once.
        /// </summary>
        public void Init(DradarelClientType userType, DradarelCourseManager manager)
        {
            _userType = userType;
            _manager = manager;
            if (_manager != null)
            {
                _manager.CourseAppended += CourseManager_CourseAppended;
                _manager.CourseRemoved += CourseManager_CourseRemoved;
                _manager.AllCourseRemoved += CourseManager_AllCourseRemoved;
                _manager.SequenceChanged += OnInnerSequenceChanged;
            }
        }

        public void Search(string key, DradarelCourseContentType type)
        {
            if (this._manager == null) return;
            // Key and type are stored before the early return, so CurrentManager switches back to
            // the main manager once both are cleared.
            _key = key;
            _type = type;
            if (string.IsNullOrWhiteSpace(key) && type == DradarelCourseContentType.None) return;
            // Every search builds a new manager: the previous one is disposed and a new one is
            // created on SearchedCoursePath with a maximum count of 0.
            if (_searchManager != null)
            {
                _searchManager.Dispose();
                _searchManager = null;
            }
            if (_searchManager == null)
            {
                _searchManager = new DradarelCourseManager(SiteConst.SearchedCoursePath, 0, _manager.QuestionLibrary(), false);
            }
            // Flag bits are 1 when key has text and 2 when a type is chosen. For example, key
            // "math" with type None gives 1, a blank key with Video gives 2, and both together
            // give 3.
            var flag = 0;
            if (!string.IsNullOrWhiteSpace(key))
            {
                flag |= 1;
            }
            if (type != DradarelCourseContentType.None)
            {
                flag |= 2;
            }
            var param = new DradarelCourseFilterParam
            {
                search = _key,
                content_type = type,
                flag = flag
            };
            // Search does not touch Items. The matches are read later by GetCourse through
            // CurrentManager.
            _manager.Filter(_searchManager, param);
        }
        /// <summary>
        /// Refreshes the fields of the first item whose guid matches the course. The ref parameter
        /// is only read.
        /// </summary>
        public void UpdateCourse(ref DradarelCourse dradarelCourse)
        {
            var guid = dradarelCourse.CourseGuid();
            foreach (var course in this.Items)
            {
                if (course.DradarelCourse.CourseGuid() != guid) continue;

                var info = dradarelCourse.CourseInfo();
                course.Name = info.name;
                course.Tag = string.IsNullOrWhiteSpace(info.tag) ? SiteConst.NullTagStr : info.tag;
                course.PublishTime = info.last_modify_time;
                course.Duration = info.duration / 1000;
                course.QuestionCount = dradarelCourse.QuestionCount();

                // Only Dradarel and Video courses get a new local thumbnail task. Items of other
                // types reload whatever ImageTask they already have.
                if (info.content_type == DradarelCourseContentType.Dradarel || info.content_type == DradarelCourseContentType.Video)
                {
                    course.ImageTask = new ImageTask
                    {
                        ImgUrl = info.thumbnail_file_name,
                        Type = ThumbnailType.Course,
                        IsLocalPicture = true
                    };
                }
                ImageLoader.LoadImage(course.ImageTask);
                break;
            }
        }

        /// <summary>
        /// Off the UI thread, the handler calls itself again through Dispatcher.Invoke, which
        /// blocks. AddCourse therefore runs only on the UI thread, and the notifying thread waits
        /// until the item has been inserted.
        /// </summary>
        private void CourseManager_CourseAppended(DradarelCourse course)
        {
            if (App.Current.Dispatcher.CheckAccess())
            {
                // append is true so the new course goes to the top, matching the newest-first
                // order of GetCourse.
                AddCourse(course, true);
            }
            else
            {
                App.Current.Dispatcher.Invoke(new DradarelCourseManager.CourseAppendedEventHandle(CourseManager_CourseAppended), new object[] { course });
            }
        }
        private void CourseManager_CourseRemoved(DradarelCourse course)
        {
            if (App.Current.Dispatcher.CheckAccess())
            {
                // Only the first item with a matching guid is removed. The break also stops the
                // lazy query from enumerating Items after it has been modified.
                var guid = course.CourseGuid();
                foreach (
                    var removeItem in
                        Items.Select(item => new {item, info = item.DradarelCourse})
                            .Where(a => a.info.CourseGuid() == guid)
                            .Select(a => a.item))
                {
                    Items.Remove(removeItem);
                    break;
                }
                // _index drops by one for each removal and is set back to zero once the list is
                // empty.
                if (Items.Count == 0)
                {
                    _index = 0;
                }
                else
                {
                    _index--;
                }
            }
            else
            {
                App.Current.Dispatcher.Invoke(new DradarelCourseManager.CourseRemovedEventHandle(CourseManager_CourseRemoved), new object[] { course });
            }
        }
        /// <summary>
        /// Clears every item and resets _index on the UI thread, re-dispatching when called from
        /// another thread.
        /// </summary>
        private void CourseManager_AllCourseRemoved()
        {
            if (App.Current.Dispatcher.CheckAccess())
            {
                _index = 0;
                Items.Clear();
            }
            else
            {
                App.Current.Dispatcher.Invoke(new AllCourseRemovedEventHandle(CourseManager_AllCourseRemoved));
            }
        }
        /// <summary>
        /// Forwards the manager's SequenceChanged to this view model's own event, on the UI thread.
        /// </summary>
        private void OnInnerSequenceChanged()
        {
            if (App.Current.Dispatcher.CheckAccess())
            {
                OnSequenceChanged();
            }
            else
            {
                App.Current.Dispatcher.Invoke(new SequenceChangedEventHandle(OnInnerSequenceChanged));
            }
        }

        public event SequenceChangedEventHandle SequenceChanged;
        protected virtual void OnSequenceChanged()
        {
            var handle = SequenceChanged;
            if (handle != null) handle();
        }
        #region BaseCourseListViewModel

        private DradarelCourseManager CurrentManager()
        {
            // A search is active when the key is not blank or the type is not None; otherwise the
            // main manager is read.
            var man = string.IsNullOrWhiteSpace(_key) && _type == DradarelCourseContentType.None ? _manager : _searchManager;
            return man;
        }
        /// <summary>
        /// Returns null when there is no manager, when index is negative or when pageCount is not
        /// positive. Returns an empty list when no courses are left. Pages are counted back from
        /// the end: with 10 courses, index 0 and pageCount 4 give lastIndex 9 and beginIndex 6, so
        /// courses 9, 8, 7 and 6 are fetched. Index 8 gives lastIndex 1 and a beginIndex clamped to
        /// 0, and index 10 gives lastIndex -1 and an empty list.
        /// </summary>
        public List<DradarelCourse> GetCourse(int index, int pageCount)
        {
            var manager = CurrentManager();
            if (manager == null || index < 0 || pageCount <= 0)
            {
                return null;
            }
            var ret = new List<DradarelCourse>();
            var count = manager.Count();

            if (count == 0)
            {
                return ret;
            }

            var lastIndex = count - 1 - index;
            if (lastIndex < 0)
            {
                return ret;
            }
            var beginIndex = lastIndex - pageCount + 1;
            if (beginIndex < 0)
            {
                beginIndex = 0;
            }
            for (int i = lastIndex; i >= beginIndex; --i)
            {
                var course = manager.Course(i);
                // Each fetched course is also appended to Items and counted in _index. When only
                // GetCourse has added items, Index therefore equals the start of the next page.
                AddCourse(course);
                ret.Add(course);
            }
            return ret;
        }

        private void AddCourse(DradarelCourse dradarelCourse, bool append = false)
        {
            // The stored duration is divided by 1000, and a blank tag falls back to NullTagStr,
            // the same rules UpdateCourse applies.
            var info = dradarelCourse.CourseInfo();
            var vm = new CourseInfosViewModel
            {
                Id = (int)info.id,
                Name = info.name,
                PublishTime = info.last_modify_time,
                Guid = info.guid,
                Duration = info.duration / 1000,
                CourseContentType = info.content_type,
                QuestionCount = dradarelCourse.QuestionCount(),
                DradarelCourse = dradarelCourse,
                Tag = string.IsNullOrWhiteSpace(info.tag) ? SiteConst.NullTagStr : info.tag,
                TemplateType =  _userType == DradarelClientType.Teacher ? CourseTemplateType.Teacher : CourseTemplateType.Common,
                IsTeacher = _userType == DradarelClientType.Teacher
        };
            if (vm.CourseContentType == DradarelCourseContentType.Dradarel || vm.CourseContentType == DradarelCourseContentType.Video)
            {
                vm.ImageTask = new ImageTask
                {
                    ImgUrl = info.thumbnail_file_name,
                    IsLocalPicture = true,
                    Type = ThumbnailType.Course
                };
                ImageLoader.LoadImage(vm.ImageTask);
            }
            // To insert at the front, the current items are copied aside and Items is cleared. The
            // new item is then added, followed by the old items in their previous order.
            if (append)
            {
                var temp = new ObservableCollection<CourseInfosViewModel>();
                foreach (var tmp in Items)
                {
                    temp.Add(tmp);
                }
                Items.Clear();
                Items.Add(vm);
                foreach (var tmp in temp)
                {
                    Items.Add(tmp);
                }
                temp.Clear();
            }
            else
            {
                Items.Add(vm);
            }
            _index++;
        }

        /// <summary>
        /// Only asks the main manager to remove each course. Items changes later, when the manager
        /// reports each removal through CourseRemoved.
        /// </summary>
        public override void Remove(List<CourseInfosViewModel> list)
        {
            if (list == null || list.Count == 0) return;
            foreach (var vm in list)
            {
                _manager.Remove(vm.DradarelCourse);
            }
        }

        /// <summary>
        /// Sets PublishCount on the first item whose guid matches the course. Exceptions, such as
        /// those from reading course info, are logged and swallowed.
        /// </summary>
        public void UpdateCourseClassList(ref DradarelCourse course,int classCount)
        {
            try
            {
                var info = course.CourseInfo();
                var guid = info.guid;
                foreach (var course1 in this.Items)
                {
                    if (guid != course1.DradarelCourse.CourseGuid()) continue;
                        course1.PublishCount = classCount;
                    break;
                }
            }catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
        public int Index
        {
            get
            {
                return _index;
            }
        }

        /// <summary>
        /// Hides the base Reset so that _index is cleared as well. A call through a
        /// BaseCourseListViewModel reference runs only the base method and leaves _index unchanged.
        /// </summary>
        public new void Reset()
        {
            base.Reset();
            _index = 0;
        }
        #endregion
    }
}
