namespace VeldaRel.Business.Model
{
    public class AcitivtyIdAndVersionModel
    {
        public int Id { get; set; }

        /// <summary>
        /// Version is a long, like the other activity version fields.
        /// </summary>
        public long Version { get; set; }
    }
}
