namespace fc_talking_manager_org_datalib
{
    public class BdImage
    {
        public string imagePath { get; set; }
    }
}
