using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.ViewModel.Course
{
    /// <summary>
    /// 本地缓存（离线）课件列表：一次载入缓存中的全部课件，并跟随缓存的变化。
    /// </summary>
    public class CacheCourseListViewModel : LocalCourseListViewModel
    {
        public void Init(DradarelCourseManager manager)
        {
            // Init runs even with a null manager; only the loading of courses is skipped.
            Init(DradarelClientType.Guest, manager);
            if (manager != null)
            {
                // Requests from 0 with the cache's full count, so the whole cache loads without
                // paging.
                GetCourse(0, manager.Count());
            }
        }

        /// <summary>
        /// 停止跟随缓存
        /// </summary>
        public void Uninitialize()
        {
            Dispose();
        }
    }
}
