namespace VeldaRel.Business.Params
{
    public class AnswerParams
    {
        public int ClassId { get; set; }

        /// <summary>
        /// The spelling is the serialized key. Renaming it changes the field name sent.
        /// </summary>
        public int CousreId { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int StudentId { get; set; }
    }
}
