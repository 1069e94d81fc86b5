namespace VeldaRel.Business.Params
{
    public class AddNoticeParams
    {
        public string ClassIds { get; set; }

        public string Content { get; set; }

        public string Guid { get; set; }

        public int SubjectId { get; set; }

        public int TeacherId { get; set; }

        public int Type { get; set; }
    }
}
