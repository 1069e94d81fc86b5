using System;

namespace VeldaRel.Business.Model
{
    public class SchoolLearnPlanInfoModel
    {
        public string AccountName { get; set; }

        public DateTime CreateTime { get; set; }

        public int DownloadNum { get; set; }

        public int Id { get; set; }

        public bool IsOwn { get; set; }

        public string Name { get; set; }
    }
}
