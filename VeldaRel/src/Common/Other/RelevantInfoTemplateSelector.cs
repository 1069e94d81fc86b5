/*
 * Maps an item's DradarelCourseExtItemType value, read through reflection, to one of four
 * templates for related course info: course, web site, text or attachment.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger.ExtInfo;

namespace VeldaRel.Common.Other
{
    /// <summary>
    /// Picks a template from the first public property of type DradarelCourseExtItemType. Items without
    /// such a property are treated as course items.
    /// </summary>
    public class RelevantInfoTemplateSelector : DataTemplateSelector
    {
        public DataTemplate RelevantCourseTemplate
        {
            get;
            set;
        }

        public DataTemplate WebSiteTemplate
        {
            get;
            set;
        }

        public DataTemplate TextTemplate
        {
            get;
            set;
        }

        public DataTemplate AttatchmentTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item skips the lookup and returns null.
            DataTemplate template = null;
            if (item != null)
            {
                // 通过反射，拿到属性信息。
                var itemType = item.GetType();
                DradarelCourseExtItemType courseExtItemType = DradarelCourseExtItemType.DradarelCourseExtItemTypeCourse;

                PropertyInfo[] properties = itemType.GetProperties();
                foreach (var p in properties)
                {
                    // The comparison is on the exact declared type, so a nullable
                    // DradarelCourseExtItemType property does not count. GetProperties has no
                    // fixed order, so with two such properties either one may be read.
                    if (p.PropertyType == typeof(DradarelCourseExtItemType))
                    {
                        courseExtItemType = (DradarelCourseExtItemType)p.GetValue(item, null);
                        break;
                    }
                }

                switch (courseExtItemType)
                {
                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeCourse:
                        template = RelevantCourseTemplate;
                        break;

                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl:
                        template = WebSiteTemplate;
                        break;

                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeText:
                        template = TextTemplate;
                        break;

                    case DradarelCourseExtItemType.DradarelCourseExtItemTypeAttatchment:
                        template = AttatchmentTemplate;
                        break;
                    // A value outside the four named members, such as a cast integer the enum does
                    // not define, is shown with TextTemplate rather than left without a template.
                    default:
                        template = TextTemplate;
                        break;
                }
            }

            return template;
        }

    }
}
