using System;

namespace VeldaRel.Business.Model
{
    public class ClassListModel
    {
        public ClassTypeCode ClassTypeCode { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Per-class flag that comes with the response; it is not computed on the client.
        /// </summary>
        public bool Editable { get; set; }

        public string GradeName { get; set; }

        public int HeadCount { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        public string PicUrl { get; set; }

        public string SchoolName { get; set; }

        public string SchoolStageName { get; set; }
    }
}
