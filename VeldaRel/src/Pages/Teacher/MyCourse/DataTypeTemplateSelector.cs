/*
 * Chooses one of four course templates for a WPF item by reading a CourseTemplateType value off
 * the item through reflection. It scans the item's public properties for the first one whose
 * declared type is exactly CourseTemplateType and maps Offline, Local, Cloud or Resource to the
 * matching template property. Items without such a property get the offline template. A null item,
 * or a value outside those four, gives null.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    public class DataTypeTemplateSelector:DataTemplateSelector
    {
        public DataTemplate OfflineCourseTemplate { get; set; }

        public DataTemplate LocalCourseTemplate { get; set; }

        public DataTemplate CloudCourseTemplate { get; set; }

        public DataTemplate ResourcePoolCourseTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate selectedTemplate = null;
            if (item!=null)
            {
                var type = item.GetType();
                var templateType = CourseTemplateType.Offline;
                // Reflection runs on every call, and GetProperties returns properties in no
                // guaranteed order, so if an item has two such properties the one used is not
                // fixed.
                var properites = type.GetProperties();
                foreach (var pro in properites)
                {
                    // The match is on the exact declared type, so a property of type
                    // CourseTemplateType? is not picked up and the item falls back to Offline.
                    if (pro.PropertyType == typeof (CourseTemplateType))
                    {
                        templateType = (CourseTemplateType) pro.GetValue(item, null);
                        break;
                    }
                }
                switch (templateType)
                {
                    case CourseTemplateType.Offline:
                        selectedTemplate = OfflineCourseTemplate;
                        break;
                    case CourseTemplateType.Local:
                        selectedTemplate = LocalCourseTemplate;
                        break;
                    case CourseTemplateType.Cloud:
                        selectedTemplate = CloudCourseTemplate;
                        break;
                    case CourseTemplateType.Resource:
                        selectedTemplate = ResourcePoolCourseTemplate;
                        break;
                }
            }

            return selectedTemplate;
        }
    }
}
