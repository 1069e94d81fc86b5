namespace VeldaRel
{
    /// <summary>
    /// Root VeldaRel namespace, like SchoolImageListModel.
    /// </summary>
    public class SchoolImageModel
    {
        public string Name { get; set; }
    }
}
