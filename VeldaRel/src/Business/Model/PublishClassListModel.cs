namespace VeldaRel.Business.Model
{
    public class PublishClassListModel
    {
        public string GradeName { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        public string SchoolName { get; set; }

        public string SchoolStageName { get; set; }
    }
}
