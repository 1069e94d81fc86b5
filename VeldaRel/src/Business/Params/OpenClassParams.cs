using System;

namespace VeldaRel.Business.Params
{
    /// <summary>
    /// Class creation parameters. EndTime is nullable so unset differs from a date; FreeOrNot and
    /// IsOnlyGK are ints, not bools.
    /// </summary>
    public class OpenClassParams
    {
        public int CommonTypeId { get; set; }

        public int CreaterId { get; set; }

        public DateTime? EndTime { get; set; }

        public int FreeOrNot { get; set; }

        public int GradeId { get; set; }

        public int IsOnlyGK { get; set; }

        public string Name { get; set; }

        public string PicUrl { get; set; }

        public int SchoolId { get; set; }

        public int SchoolStageId { get; set; }
    }
}
