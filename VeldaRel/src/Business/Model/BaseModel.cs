using System;

namespace VeldaRel.Business.Model
{
    public class BaseModel
    {
        public int Id { get; set; }

        /// <summary>
        /// CreateTime is a DateTime, not a string.
        /// </summary>
        public DateTime CreateTime { get; set; }
    }
}
