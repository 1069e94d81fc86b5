/*
 * Identifies one wrong-question entry by question id and Guid, with its name and student, course
 * and activity ids.
 */
namespace VeldaRel.Business.Model
{
    public class WrongQuestionListModel : BaseModel
    {
        public int QuestionId { get; set; }

        public string Guid { get; set; }

        public string Name { get; set; }

        public int StudentId { get; set; }

        public int CourseId { get; set; }

        public int ActivityId { get; set; }
    }
}
