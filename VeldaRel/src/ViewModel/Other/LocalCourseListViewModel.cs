/*
 * Mirrors the courses held by a native course manager into the bound Items list. After Init it
 * follows the manager's append, remove, clear and sequence events, and any event raised off the UI
 * thread is re-run on the dispatcher before Items is touched. Search fills a separate search
 * manager, and CurrentManager chooses between the two, so GetCourse pages through either the full
 * set or the search results. GetCourse reads from the highest manager index downward, and _index
 * counts the loaded items, so it can serve as the start of the next page. Dispose detaches the
 * event handlers.
 */
using VeldaRel.ViewModel.Course;
using System;
using System.Collections.Generic;
using System.Linq;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Common.Const;
using VeldaRel.Log;
using VeldaRel.Utils.ImageLoad;
using System.Windows;

namespace VeldaRel.ViewModel.Other
{
    public class LocalCourseListViewModel : BaseCourseListViewModel
    {
        /// <summary>
        /// Main course container, set by Init; its events drive Items, and Remove and Search always
        /// go through it.
        /// </summary>
        private DradarelCourseManager _manager;
        /// <summary>
        /// Holds the result of the latest Search; each new search disposes the old one and creates
        /// a new one.
        /// </summary>
        private DradarelCourseManager _searchManager;
        private DradarelClientType _userType = DradarelClientType.Guest;
        /// <summary>
        /// Together with _type, selects which manager CurrentManager returns.
        /// </summary>
        private string _key;
        private DradarelCourseContentType _type;
        /// <summary>
        /// 已经加载的索引
        /// </summary>
        private int _index = 0;

        /// <summary>
        /// 通知資源刷新
        /// </summary>
        public event SequenceChangedEventHandle SequenceChanged;
        #region 重载
        /// <summary>
        /// 资源释放
        /// </summary>
        public new void Dispose()
        {
            // Unsubscribing drops the manager's references to this view model; the search manager
            // is only released, not disposed.
            base.Dispose();
            if (_manager != null)
            {
                _manager.CourseAppended -= CourseManager_CourseAppended;
                _manager.CourseRemoved -= CourseManager_CourseRemoved;
                _manager.AllCourseRemoved -= CourseManager_AllCourseRemoved;
                _manager.SequenceChanged -= OnInnerSequenceChanged;
                _manager = null;
            }

            //搜索管理资源
            _searchManager = null;
        }
        #endregion

        #region 初始化类

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="userType">使用用户类型</param>
        /// <param name="manager">资源管理调度者</param>
        public void Init(DradarelClientType userType, DradarelCourseManager manager)
        {
            // With a null manager no events are attached, Search returns at once, and GetCourse
            // returns null until a search manager exists.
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
        #endregion

        #region 搜索


        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="key"></param>
        public void Search(string key, DradarelCourseContentType type)
        {
            //为空不管

            if (_manager == null) return;
            // The key and type are saved before the empty check, so a blank key with type None
            // switches CurrentManager back to the main manager without running a search.
            _key = key;
            _type = type;
            if (string.IsNullOrWhiteSpace(key) && type == DradarelCourseContentType.None) return;
      

            //初始化搜索管理
            if (_searchManager != null)
            {
                // Disposing the previous container means every search starts from an empty result
                // set.
                _searchManager.Dispose();
                _searchManager = null;
            }
            if (_searchManager == null)
                _searchManager = new DradarelCourseManager(SitePathConst.SearchedCoursePath, 0, _manager.QuestionLibrary(),
                    false);

            //搜索
            var filter = new DradarelCourseFilterParam(_key, type);
            // Items is not changed here; the results are read later through GetCourse, because
            // CurrentManager now returns the search manager.
            _manager.Filter(_searchManager, filter);
        }
        #endregion

        #region 管理

        /// <summary>
        /// 更新课件
        /// </summary>
        public void UpdateCourse(DradarelCourse dradarelCourse)
        {
            // Only the first item with the same course guid is refreshed.
            string guid = dradarelCourse.CourseGuid();
            foreach (CourseInfosViewModel course in Items)
            {
                if (course.DradarelCourse.CourseGuid() != guid) continue;
                DradarelCourseInfo info = dradarelCourse.CourseInfo();
                course.Name = info.name;
                course.Tag = string.IsNullOrWhiteSpace(info.tag) ? SiteConst.NullTagStr : info.tag;
                course.PublishTime = info.last_modify_time;
                // The source value is in milliseconds, so 90000 becomes 90 seconds.
                course.Duration = info.duration / 1000; //需要转换为秒值显示
                course.QuestionCount = dradarelCourse.QuestionCount();
                // Only Dradarel and video courses get a local thumbnail. Others keep their current
                // ImageTask, which is still reloaded below.
                if (info.content_type == DradarelCourseContentType.Dradarel || info.content_type == DradarelCourseContentType.Video)
                {
                    course.ImageTask = new ImageTask()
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
        #endregion

        #region 事件

        /// <summary>
        /// 资源添加
        /// </summary>
        private void CourseManager_CourseAppended(DradarelCourse course)
        {
            // On the UI thread the course is inserted at the top; otherwise the same handler is
            // re-run through the dispatcher, and Invoke blocks the raising thread until it
            // finishes.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                AddCourse(course, true);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new DradarelCourseManager.CourseAppendedEventHandle(CourseManager_CourseAppended), course);
            }
        }
        /// <summary>
        /// 资源移除
        /// </summary>
        private void CourseManager_CourseRemoved(DradarelCourse course)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                string guid = course.CourseGuid();
                // Only the first match is removed, and the break stops the enumeration right after
                // Items is changed.
                foreach (CourseInfosViewModel item in Items.Where(item => item.DradarelCourse.CourseGuid() == guid))
                {
                    Items.Remove(item);
                    break;
                }
                // Removing an item lowers the loaded count so the next page starts one position
                // earlier; an emptied list resets it to 0.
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
                Application.Current.Dispatcher.Invoke(new DradarelCourseManager.CourseRemovedEventHandle(CourseManager_CourseRemoved), course);
            }
        }

        /// <summary>
        /// 移除所有资源
        /// </summary>
        private void CourseManager_AllCourseRemoved()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // The count and the list are reset together, so paging restarts at the newest
                // manager entry.
                _index = 0;
                Items.Clear();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new AllCourseRemovedEventHandle(CourseManager_AllCourseRemoved));
            }
        }
        /// <summary>
        /// 通知资源刷新
        /// </summary>
        private void OnInnerSequenceChanged()
        {
            // Passes the manager's notice on to this view model's SequenceChanged, always on the
            // UI thread.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnSequenceChanged();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new SequenceChangedEventHandle(OnInnerSequenceChanged));
            }
        }

        protected virtual void OnSequenceChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null reference.
            SequenceChangedEventHandle handler = SequenceChanged;
            if (handler != null) handler();
        }

        #endregion

        #region 获取
        /// <summary>
        /// 获取当前应该加载的资源容器
        /// </summary>
        /// <returns></returns>
        private DradarelCourseManager CurrentManager()
        {
            // Uses the same test as Search: a non-blank key or a type other than None selects the
            // search results.
            var manager = string.IsNullOrWhiteSpace(_key) && _type == DradarelCourseContentType.None ? _manager : _searchManager;
            return manager;
        }

        /// <summary>
        /// 获取指定资源
        /// </summary>
        /// <param name="index">开始的索引</param>
        /// <param name="pageCount">加载的数量</param>
        /// <returns>课件</returns>
        public List<DradarelCourse> GetCourse(int index, int pageCount)
        {
            DradarelCourseManager manager = CurrentManager();
            // An invalid start, a non-positive page size or no manager gives null, while an empty
            // manager or a start past the end gives an empty list.
            if (manager == null || index < 0 || pageCount <= 0) return null;

            var list = new List<DradarelCourse>();
            //有几个
            int count = manager.Count();
            if (count == 0) return list;

            //从index开始
            int start = count - 1 - index;
            if (start < 0) return list;
            int end = start - pageCount + 1;
            if (end < 0)
            {
                end = 0;
            }
            for (int i = start; i >= end; --i)
            {
                DradarelCourse course = manager.Course(i);
                // Each fetched course is also added to Items and raises _index, so passing Index
                // as the next start continues where this page stopped.
                AddCourse(course);
                list.Add(course);
            }
            return list;
        }

        /// <summary>
        /// 增加智课件
        /// </summary>
        /// <param name="dradarelCourse">智课件指针</param>
        /// <param name="append">资源是否追加到前面</param>
        private void AddCourse(DradarelCourse dradarelCourse, bool append = false)
        {
            CourseInfosViewModel course = Create(dradarelCourse);
            if (append)
            {
                // Courses from the append event go to the top, in front of the pages loaded from
                // the highest manager index downward.
                Items.Insert(0, course);
            }
            else
            {
                Items.Add(course);
            }
            // Counts both inserts at the top and paged adds.
            _index++;
        }

        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="dradarelCourse"></param>
        /// <returns></returns>
        private CourseInfosViewModel Create(DradarelCourse dradarelCourse)
        {
            //资源显示类
            DradarelCourseInfo info = dradarelCourse.CourseInfo();
            // Teacher users get the Local template and IsTeacher set; every other user type gets
            // the Offline template.
            CourseInfosViewModel course = new CourseInfosViewModel()
            {
                Id = (int)info.id,
                Name = info.name,
                PublishTime = info.last_modify_time,
                Guid = info.guid,
                Duration = info.duration / 1000,//需要转换为秒值显示
                CourseContentType = info.content_type,
                QuestionCount = dradarelCourse.QuestionCount(),
                DradarelCourse = dradarelCourse,
                Tag = string.IsNullOrWhiteSpace(info.tag) ? SiteConst.NullTagStr : info.tag,
                TemplateType = _userType == DradarelClientType.Teacher ? Business.Enum.CourseTemplateType.Local : Business.Enum.CourseTemplateType.Offline,
                IsTeacher = _userType == DradarelClientType.Teacher
            };


            // Only Dradarel and video courses get a local thumbnail, which starts loading here;
            // other types keep the default ImageTask and load nothing.
            if (course.CourseContentType == DradarelCourseContentType.Dradarel || course.CourseContentType == DradarelCourseContentType.Video)
            {
                course.ImageTask = new ImageTask()
                {
                    ImgUrl = info.thumbnail_file_name,
                    IsLocalPicture = true,
                    Type = ThumbnailType.Course,
                };
                ImageLoader.LoadImage(course.ImageTask);
            }
            return course;
        }

        #endregion
        /// <summary>
        /// 删除资源
        /// </summary>
        /// <param name="list">删除的资源</param>
        public override void Remove(List<CourseInfosViewModel> list)
        {
            // Only asks the main manager to delete the courses; Items changes later, when the
            // manager raises CourseRemoved.
            if (list == null || list.Count == 0) return;
            foreach (CourseInfosViewModel item in list)
            {
                _manager.Remove(item.DradarelCourse);
            }
        }

        /// <summary>
        /// 更新班级
        /// </summary>
        /// <param name="course"></param>
        /// <param name="classCount"></param>
        public void UpdateCourseClassList(ref DradarelCourse course, int classCount)
        {
            // Sets the publish count on the first item with the same guid; any exception is logged
            // and not rethrown.
            try
            {
                //找资源
                DradarelCourseInfo info = course.CourseInfo();
                string guid = info.guid;
                foreach (CourseInfosViewModel course1 in Items.Where(course1=>guid == course1.DradarelCourse.CourseGuid()))
                {
                    course1.PublishCount = classCount;
                    break;
                }

            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        public int Index=>_index;


        /// <summary>
        /// 重置数据（调用这个函数，可以充值ViewModel到初始状态）
        /// </summary>
        public new void Reset()
        {
            // Resets the base list first, then the loaded count, so the next GetCourse starts
            // again from the last manager entry.
            base.Reset();
            _index = 0;
        }

    }
}
