/*
 * Keeps one list view model for each resource type and hands out the one for the selected type.
 * The three instances are created once and kept, so switching type keeps each list's items, page
 * index and query. SetType only changes the selection, and any type not handled falls back to the
 * course list.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Views.Common.Query;

namespace VeldaRel.ViewModel.Other
{
    public class ResourceListManager
    {
        private readonly ResourceListViewModel _schoolCourseListViewModel = new SchoolCourseListViewModel();

        private readonly ResourceListViewModel _planListViewModel = new LearnPlanListViewModel();

        private readonly ResourceListViewModel _designListViewModel = new TeachDesignListViewModel();

        /// <summary>
        /// Starts on courses, so GetCurrentModel returns the course list until SetType is called.
        /// </summary>
        private ResourceType _resourceType = ResourceType.Course;

        public ResourceType ResourceType
            => _resourceType;

        public ResourceListViewModel GetCurrentModel()
        {
            switch (_resourceType)
            {
                case ResourceType.Course:
                    return _schoolCourseListViewModel;
                case ResourceType.Plan:
                    return _planListViewModel;
                case ResourceType.Design:
                    return _designListViewModel;
                default:
                    return _schoolCourseListViewModel;
            }
        }

        public void SetType(ResourceType type) => _resourceType = type;
   
    }
}
