namespace VeldaRel.Business.Model
{
    public class SchoolImageModel
    {
        public string Name { get; set; }
    }
}
