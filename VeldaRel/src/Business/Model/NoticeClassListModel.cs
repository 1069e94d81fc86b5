namespace VeldaRel.Business.Model
{
    public class NoticeClassListModel
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
