/*
 * Chooses a WPF data template for a bound item by reading, through reflection, its first public
 * property typed as DradarelCourseContentType and mapping that value to one of two templates set
 * from XAML.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger.Course;

namespace VeldaRel.Common.Other
{
    /// <summary>
    /// Only Homework gets the worksheet template. Any other value, or an item without a
    /// DradarelCourseContentType property, gets the course template.
    /// </summary>
    public class CourseContentTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CourseTemplate
        {
            get;
            set;
        }

        public DataTemplate WorksheetTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// A null item skips the lookup and returns null. The declared property type must equal the
        /// enum exactly, so a nullable enum property is not picked up. If several properties match,
        /// the first one GetProperties lists wins, and that order is not fixed.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = null;
            if (item != null)
            {
                // 通过反射，拿到属性信息。
                var itemType = item.GetType();
                DradarelCourseContentType courseContentType = DradarelCourseContentType.Dradarel;

                PropertyInfo[] properties = itemType.GetProperties();
                foreach (var p in properties)
                {
                    if (p.PropertyType == typeof(DradarelCourseContentType))
                    {
                        courseContentType = (DradarelCourseContentType)p.GetValue(item, null);
                        break;
                    }
                }

                switch (courseContentType)
                {
                    case DradarelCourseContentType.Homework:
                        template = WorksheetTemplate;
                        break;
                    default:
                        template = CourseTemplate;
                        break;
                }
            }
            return template;
        }
    }
}
