/*
 * Declares a handler type that takes a string and returns an int.
 */
namespace VeldaRel.Pages.ClassTest
{
    public delegate int AppendLibraryQuestionEventHandle(string guid);
}
