namespace VeldaRel.Business.Model
{
    public class CouresCommentTypeModel
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
