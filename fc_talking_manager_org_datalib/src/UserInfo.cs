namespace fc_talking_manager_org_datalib
{
    public class UserInfo
    {
        public string userName;
    }
}
