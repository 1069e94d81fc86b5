namespace fc_talking_manager_org_datalib
{
    public class BdOrgData
    {
        public string Id { get; set; }
    }
}
