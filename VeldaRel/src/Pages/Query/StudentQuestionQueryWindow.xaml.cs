/*
 * Result record for a question query, holding stage, grade and subject ids with names, a question
 * type with its display name, and a success flag.
 */
using VeldaRel.Common;

namespace VeldaRel.Pages.Query
{
    public class QuestionQuery
    {
        public int StageId;
        public string StageName;

        public int GradeId;
        public string GradeName;

        public int SubjectId;
        public string SubjectName;

        public string QuestionTypeName;
        public QuestionType Type;
        public bool Suc;//操作是否成功
    }
}
