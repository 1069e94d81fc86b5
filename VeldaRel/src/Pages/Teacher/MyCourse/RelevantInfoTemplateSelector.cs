using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    /// <summary>
    /// 关联内容ItemTemplate模板选择器
    /// </summary>
    public class RelevantInfoTemplateSelector:DataTemplateSelector
    {
        /// <summary>
        /// 相关课程模板
        /// </summary>
        public DataTemplate RelevantCourseTemplate { get; set; }

        /// <summary>
        /// 网站模板
        /// </summary>
        public DataTemplate WebSiteTemplate { get; set; }

        /// <summary>
        /// 文本模板
        /// </summary>
        public DataTemplate TextTemplate { get; set; }

        /// <summary>
        /// The template comes from the first public property typed exactly DradarelCourseExtItemType.
        /// Items without one fall back to the course template. A null item or an unlisted value
        /// gives null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate selectedTemplate = null;
            if (item != null)
            {
                var type = item.GetType();
                var templateType = Bridger.DradarelCourseExtItemType.DradarelCourseExtItemTypeCourse;
                // Reflection runs on every call. GetProperties has no fixed order, so several
                // matching properties make the choice unspecified.
                var properites = type.GetProperties();
                foreach (var pro in properites)
                {
                    if (pro.PropertyType == typeof(Bridger.DradarelCourseExtItemType))
                    {
                        templateType = (Bridger.DradarelCourseExtItemType)pro.GetValue(item, null);
                        break;
                    }
                }
                switch (templateType)
                {
                    case Bridger.DradarelCourseExtItemType.DradarelCourseExtItemTypeCourse:
                        selectedTemplate = RelevantCourseTemplate;
                        break;
                    case Bridger.DradarelCourseExtItemType.DradarelCourseExtItemTypeUrl:
                        selectedTemplate = WebSiteTemplate;
                        break;
                    case Bridger.DradarelCourseExtItemType.DradarelCourseExtItemTypeText:
                        selectedTemplate = TextTemplate;
                        break;
                }
            }
            return selectedTemplate;
        }
    }
}
