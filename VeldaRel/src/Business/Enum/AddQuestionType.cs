/*
 * Three targets for adding a question, numbered 0 to 2; Library is the default.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum AddQuestionType
    {
        Library,
        Course,
        KeyPot
    }
}
