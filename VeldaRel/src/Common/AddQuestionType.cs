/*
 * Two targets for adding a question: Library 0, Course 1.
 */
namespace VeldaRel.Common
{
    public enum AddQuestionType
    {
        Library, Course
    }
}
