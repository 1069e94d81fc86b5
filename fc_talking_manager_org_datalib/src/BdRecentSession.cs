namespace fc_talking_manager_org_datalib
{
    /// <summary>
    /// A recent session: Id is the user or team, senderId who sent its last message, msgNumber
    /// its unread count.
    /// </summary>
    public class BdRecentSession : BdOrgData
    {
        public string senderId { get; set; }
        public int msgNumber { get; set; }
    }
}
