namespace VeldaRel.Business.Model
{
    public class NetEaseModel
    {
        /// <summary>
        /// Lowercase names are written exactly as declared when serialized. They must keep matching
        /// the keys the other side uses.
        /// </summary>
        public string accid { get; set; }

        public string token { get; set; }
    }
}
