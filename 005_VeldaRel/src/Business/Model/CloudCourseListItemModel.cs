namespace VeldaRel.Business.Model
{
    public class CloudCourseListItemModel
    {
        public string PicUrl { get; set; }
    }
}
