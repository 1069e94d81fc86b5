/*
 * Chooses among four course templates by reading, through reflection, the first public property of
 * the item whose type is CourseTemplateType, and falls back to Offline when the item has no such
 * property.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.Enum;

namespace VeldaRel.Common.Other
{
    public class DataTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OfflineCourseTemplate
        {
            get;
            set;
        }

        public DataTemplate LocalCourseTemplate
        {
            get;
            set;
        }

        public DataTemplate CloudCourseTemplate
        {
            get;
            set;
        }

        public DataTemplate ResourcePoolCourseTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = null;
            if (item != null)
            {
                // 通过反射，拿到属性信息。
                var itemType = item.GetType();
                CourseTemplateType courseTemplateType = CourseTemplateType.Offline;

                // Only the exact declared type is compared, so a nullable CourseTemplateType
                // property never matches. When several properties match, the first in
                // GetProperties order is used.
                PropertyInfo[] properties = itemType.GetProperties();
                foreach (var p in properties)
                {
                    if (p.PropertyType == typeof(CourseTemplateType))
                    {
                        courseTemplateType = (CourseTemplateType)p.GetValue(item, null);
                        break;
                    }
                }

                // There is no default branch: a CourseTemplateType value outside the four listed
                // cases leaves the template null, as does a template property left unset in XAML.
                switch (courseTemplateType)
                {
                    case CourseTemplateType.Offline:
                        template = OfflineCourseTemplate;
                        break;
                    case CourseTemplateType.Local:
                        template = LocalCourseTemplate;
                        break;
                    case CourseTemplateType.Cloud:
                        template = CloudCourseTemplate;
                        break;
                    case CourseTemplateType.Resource:
                        template = ResourcePoolCourseTemplate;
                        break;
                }
            }
            return template;
        }

    }
}
