namespace VeldaRel.Business.Model
{
    public class StudentListModel
    {
        public string NickName { get; set; }

        public int StudentId { get; set; }
    }
}
