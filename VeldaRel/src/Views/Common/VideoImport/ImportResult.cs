/*
 * Holds a success flag together with a DradarelCourse.
 */
using VeldaRel.Bridger.Course;

namespace VeldaRel.Views.Common.VideoImport
{
    public class ImportResult
    {
        public bool Suc;
        public DradarelCourse DradarelCourse;
    }
}
