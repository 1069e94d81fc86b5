/*
 * Builds readable summaries of a filter selection: both classes extend StageGradeSubjectQuery, one
 * adding a school and one a question type, and each GetQueryDes joins the selected names in a
 * fixed order. A field counts as unselected when it is null, whitespace, or the literal "全部". When
 * every field is unselected, the method returns "全部" rather than an empty string.
 */
using VeldaRel.Common;
using VeldaRel.Business.Enum;

namespace VeldaRel.Pages.Common
{
    public class SchoolStageGradeSubjectQuery : StageGradeSubjectQuery
    {
        /// <summary>
        /// Stored for callers; GetQueryDes reads only SchoolName, not this id.
        /// </summary>
        public int SchoolId;
        public string SchoolName;
        public string GetQueryDes()
        {
            // Returns before any concatenation so a fully unfiltered query yields "全部" instead of
            // an empty string.
            if ((SchoolName == "全部" || string.IsNullOrWhiteSpace(SchoolName)) && (StageName == "全部" || string.IsNullOrWhiteSpace(StageName)) && (GradeName == "全部" || string.IsNullOrWhiteSpace(GradeName)) && (SubjectName == "全部" || string.IsNullOrWhiteSpace(SubjectName)))
            {
                return "全部";
            }

            string queryResult = string.Empty;
            if(SchoolName != "全部" && !string.IsNullOrWhiteSpace(SchoolName))
            {
                // Each of the first three parts carries a trailing space, so school "A" and stage
                // "B" with no grade or subject give "A B ", with the last space kept.
                queryResult += SchoolName + " ";
            }

            if (StageName != "全部" && !string.IsNullOrWhiteSpace(StageName))
            {
                queryResult += StageName + " ";
            }

            if (GradeName != "全部" && !string.IsNullOrWhiteSpace(GradeName))
            {
                queryResult += GradeName + " ";
            }

            if (SubjectName != "全部" && !string.IsNullOrWhiteSpace(SubjectName))
            {
                queryResult += SubjectName;
            }


            return queryResult;
        }
    }

    public class StageGradeSubjectQuestionTypeQuery : StageGradeSubjectQuery
    {
        public string QuestionTypeName;
        /// <summary>
        /// GetQueryDes does not read this; the description uses QuestionTypeName only.
        /// </summary>
        public QuestionType Type;
        public string GetQueryDes()
        {
            if ((StageName == "全部" || string.IsNullOrWhiteSpace(StageName)) && (GradeName == "全部" || string.IsNullOrWhiteSpace(GradeName)) && (SubjectName == "全部" || string.IsNullOrWhiteSpace(SubjectName))  && (QuestionTypeName == "全部" || string.IsNullOrWhiteSpace(QuestionTypeName)))
            {
                return "全部";
            }

            string queryResult = string.Empty;
            if (StageName != "全部" && !string.IsNullOrWhiteSpace(StageName))
            {
                queryResult += StageName + " ";
            }

            if (GradeName != "全部" && !string.IsNullOrWhiteSpace(GradeName))
            {
                queryResult += GradeName + " ";
            }

            if (SubjectName != "全部" && !string.IsNullOrWhiteSpace(SubjectName))
            {
                // No space follows the subject, so subject "S" and question type "T" produce "ST".
                queryResult += SubjectName;
            }

            if (QuestionTypeName != "全部" && !string.IsNullOrWhiteSpace(QuestionTypeName))
            {
                queryResult += QuestionTypeName;
            }

            return queryResult;
        }
    }
}
