/*
 * Dialog result for text or web-address entries, adding a Name to TextInputResult.
 */
using VeldaRel.Views.Teacher.MyCourse.Question;

namespace VeldaRel.Views.Teacher.MyCourse.ExtInfo
{
    public class RelatedTextInfoResult : TextInputResult
    {
        public string Name { get; set; }
    }
}
