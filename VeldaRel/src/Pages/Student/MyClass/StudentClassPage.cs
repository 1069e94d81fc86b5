/*
 * Declares a handler type that receives a course id and an answer count.
 */
namespace VeldaRel.Pages.Student.MyClass
{
    public delegate void SubmitQuestionEventHandle(int courseId, int answerCount);
}
