namespace VeldaRel.Business.Params
{
    public class AuditingParams
    {
        public int Id { get; set; }

        public int Status { get; set; }
    }
}
