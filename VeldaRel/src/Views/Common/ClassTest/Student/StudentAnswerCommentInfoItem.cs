/*
 * Holds an id, a name and an answer package guid for one student's answer comment.
 */
namespace VeldaRel.Views.Common.ClassTest.Student
{
    public class StudentAnswerCommentInfoItem
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string AnswerPackageGuid;
    }
}
