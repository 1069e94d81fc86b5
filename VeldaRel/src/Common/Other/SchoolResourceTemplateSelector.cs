/*
 * Picks a template for a school resource item from two values read through reflection. Its first
 * public ResourceType property decides between course, plan and design. For courses, a property
 * named exactly CourseContentType of type DradarelCourseContentType switches to the worksheet
 * template when it is Homework. Missing properties fall back to Course and Dradarel.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Enum;

namespace VeldaRel.Common.Other
{
    public class SchoolResourceTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CourseTemplate
        {
            get;
            set;
        }

        public DataTemplate PlanTemplate
        {
            get;
            set;
        }

        public DataTemplate DesignTemplate
        {
            get;
            set;
        }

        public DataTemplate WorksheetTemplate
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
                ResourceType resourceType = ResourceType.Course;

                PropertyInfo[] properties = itemType.GetProperties();
                foreach (var p in properties)
                {
                    if (p.PropertyType == typeof(ResourceType))
                    {
                        resourceType = (ResourceType)p.GetValue(item, null);
                        break;
                    }
                }

                // This second pass matches on both name and type, unlike the first, so a
                // DradarelCourseContentType property with any other name is ignored.
                DradarelCourseContentType courseContentType = DradarelCourseContentType.Dradarel;
                foreach (var p in properties)
                {
                    if (p.Name == "CourseContentType" && p.PropertyType == typeof(DradarelCourseContentType))
                    {
                        courseContentType = (DradarelCourseContentType)p.GetValue(item, null);
                        break;
                    }
                }

                // With no default branch, any ResourceType value other than the three listed
                // returns null.
                switch (resourceType)
                {
                    case ResourceType.Course:
                        // Example: ResourceType.Course with CourseContentType Homework gives
                        // WorksheetTemplate. ResourceType.Plan with Homework still gives
                        // PlanTemplate, because the content type only matters in this branch.
                        if (courseContentType == DradarelCourseContentType.Homework)
                        {
                            template = WorksheetTemplate;
                        }
                        else
                        {
                            template = CourseTemplate;
                        }
                        break;
                    case ResourceType.Plan:
                        template = PlanTemplate;
                        break;
                    case ResourceType.Design:
                        template = DesignTemplate;
                        break;
                }
            }
            return template;
        }

    }
}
