namespace VeldaRel.Business.Model
{
    /// <summary>
    /// Only Id and Name are kept for each list row.
    /// </summary>
    public class ActivityListItemModel
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
