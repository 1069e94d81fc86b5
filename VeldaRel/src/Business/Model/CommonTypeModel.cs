namespace VeldaRel.Business.Model
{
    public class CommonTypeModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string TypeCode { get; set; }
    }
}
