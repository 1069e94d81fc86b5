namespace VeldaRel.Business.Model
{
    public class CloudQuestionListItemModel : BaseModel
    {
        public string Guid { get; set; }

        public string Name { get; set; }
    }
}
