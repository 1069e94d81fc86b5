namespace VeldaRel.Business.Model
{
    public class NeClassListModel
    {
        public int ClassId { get; set; }

        public string ClassName { get; set; }

        public string GroupId { get; set; }

        public int NESign { get; set; }
    }
}
