namespace VeldaRel.Business.Model
{
    public class CouresCommentCompositeModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public double Score { get; set; }
    }
}
