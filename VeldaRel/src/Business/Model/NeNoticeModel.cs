namespace VeldaRel.Business.Model
{
    public class NeNoticeModel
    {
        public int ClassTeaStuId { get; set; }

        public int Status { get; set; }
    }
}
