using System;

namespace VeldaRel.Business.Model
{
    public class SchoolNoticeModel
    {
        public string Content { get; set; }

        public DateTime CreateTime { get; set; }

        public int Id { get; set; }
    }
}
