/*
 * Id-name pair for a school stage, plus a detail form adding creation time and description.
 */
using System;

namespace VeldaRel.Business.Model
{
    public class SchoolStageModel
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class SchoolStageDetailViewModel : SchoolStageModel
    {
        public DateTime CreateTime { get; set; }

        public string Description { get; set; }
    }
}
