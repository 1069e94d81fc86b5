namespace VeldaRel.Business.Model
{
    /// <summary>
    /// Has no members, so it carries no data.
    /// </summary>
    public class AgencyBindingInfoModel
    {
    }
}
