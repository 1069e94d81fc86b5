/*
 * Filter-state objects for course, question and plan lists, arranged as a hierarchy over SucQuery
 * and GradeQuery. Each class adds its own id and name fields. Its Set copies those fields after
 * base.Set, and most Reset and IsSameWithDefault overrides also chain to the base first. The Set
 * methods are overloads taking the class's own type, so a full copy happens only when the
 * argument's static type matches. IsSameWithDefault compares only numeric ids and the question
 * type, never the display names.
 */
using VeldaRel.Business.Enum;

namespace VeldaRel.Common.Other
{
    public class GradeQuery : SucQuery
    {
        /// <summary>
        /// 0 is the value that Reset restores and that IsSameWithDefault tests for.
        /// </summary>
        public int GradeId;
        public string GradeName;

        /// <summary>
        /// This overloads rather than overrides the virtual Set(SucQuery). If the argument is typed
        /// as SucQuery, only Suc is copied.
        /// </summary>
        public void Set(GradeQuery query)
        {
            base.Set(query);
            GradeId = query.GradeId;
            GradeName = query.GradeName;
        }

        public override void Reset()
        {
            // Only the grade fields are cleared here, and Suc keeps its value.
            GradeId = 0;
            GradeName = string.Empty;
        }

        public override bool IsSameWithDefault()
        {
            // The base always returns true, so the result depends only on GradeId being 0.
            var result = base.IsSameWithDefault()
                         && GradeId == 0;
            return result;
        }
    }

    public class LocalCourseQuery : SucQuery
    {
        public int DradarelType;
        public string DradarelTypeName;

        public void Set(LocalCourseQuery query)
        {
            base.Set(query);
            DradarelType = query.DradarelType;
            DradarelTypeName = query.DradarelTypeName;
        }

        public override void Reset()
        {
            base.Reset();
            DradarelType = 0;
            DradarelTypeName = string.Empty;
        }

        public override bool IsSameWithDefault()
        {
            // Only DradarelType is compared, which gives the same result as chaining to SucQuery's
            // constant true.
            var result = DradarelType == 0;
            return result;
        }
    }

    public class ClassCourseQuery : GradeQuery
    {
        public int SubjectId;
        public string SubjectName;
        public int DradarelType;
        public string DradarelTypeName;

        public void Set(ClassCourseQuery query)
        {
            // base.Set resolves to GradeQuery.Set, so Suc and the grade fields are copied before
            // the subject and type fields.
            base.Set(query);
            SubjectId = query.SubjectId;
            SubjectName = query.SubjectName;
            DradarelType = query.DradarelType;
            DradarelTypeName = query.DradarelTypeName;
        }

        public override void Reset()
        {
            base.Reset();
            SubjectId = 0;
            SubjectName = string.Empty;
            DradarelType = 0;
            DradarelTypeName = string.Empty;
        }

        public override bool IsSameWithDefault()
        {
            // All three ids must be 0. For example, setting only SubjectId to 3 makes this false.
            var result = base.IsSameWithDefault()
                         && SubjectId == 0
                         && DradarelType == 0;
            return result;
        }
    }

    public class SubjectCourseQuery : GradeQuery
    {
        public int DradarelType;
        public string DradarelTypeName;

        public void Set(SubjectCourseQuery query)
        {
            base.Set(query);
            DradarelType = query.DradarelType;
            DradarelTypeName = query.DradarelTypeName;
        }

        public override void Reset()
        {
            base.Reset();
            DradarelType = 0;
            DradarelTypeName = string.Empty;
        }

        public string GetQueryDes()
        {
            // A missing name or 全部 gives 全部. Any other name is returned with one trailing space,
            // e.g. Grade1 gives "Grade1 ". No other field contributes.
            if (GradeName == "全部" || string.IsNullOrWhiteSpace(GradeName))
            {
                return "全部";
            }
            var searchDescription = string.Empty;
            if (GradeName != "全部" && !string.IsNullOrWhiteSpace(GradeName))
            {
                searchDescription = searchDescription + GradeName + " ";
            }
            return searchDescription;
        }

        public override bool IsSameWithDefault()
        {
            var result = base.IsSameWithDefault()
                         && DradarelType == 0;
            return result;
        }
    }

    public class QuestionQuery : GradeQuery
    {
        public int StageId;
        public string StageName;
        public int SubjectId;
        public string SubjectName;
        /// <summary>
        /// QuestionType.None, not 0, is the cleared and default value for Type.
        /// </summary>
        public QuestionType Type;
        public string QuestionTypeName;

        public void Set(QuestionQuery query)
        {
            base.Set(query);
            StageId = query.StageId;
            StageName = query.StageName;
            SubjectId = query.SubjectId;
            SubjectName = query.SubjectName;
            Type = query.Type;
            QuestionTypeName = query.QuestionTypeName;
        }

        public override void Reset()
        {
            base.Reset();
            SubjectId = 0;
            SubjectName = string.Empty;
            StageId = 0;
            StageName = string.Empty;
            Type = QuestionType.None;
            QuestionTypeName = string.Empty;
        }

        public override bool IsSameWithDefault()
        {
            // Grade, stage and subject ids must all be 0, and Type must be None.
            var result = base.IsSameWithDefault()
                         && StageId == 0
                         && SubjectId == 0
                         && Type == QuestionType.None;
            return result;
        }
    }

    public class CloudCourseQuery : GradeQuery
    {
        public int StageId;
        public string StageName;
        public int SubjectId;
        public string SubjectName;
        public int DradarelType;
        public string DradarelTypeName;

        public void Set(CloudCourseQuery query)
        {
            base.Set(query);
            StageId = query.StageId;
            StageName = query.StageName;
            SubjectId = query.SubjectId;
            SubjectName = query.SubjectName;
            DradarelType = query.DradarelType;
            DradarelTypeName = query.DradarelTypeName;
        }

        public override void Reset()
        {
            base.Reset();
            SubjectId = 0;
            SubjectName = string.Empty;
            StageId = 0;
            StageName = string.Empty;
            DradarelType = 0;
            DradarelTypeName = string.Empty;
        }

        public override bool IsSameWithDefault()
        {
            // Grade, stage, subject and type ids must all be 0.
            var result = base.IsSameWithDefault()
                         && StageId == 0
                         && SubjectId == 0
                         && DradarelType == 0;
            return result;
        }
    }

    public class PlanDesignQuery : GradeQuery
    {
        public int SchoolId;
        public string SchoolName;
        public int StageId;
        public string StageName;
        public int SubjectId;
        public string SubjectName;

        public void Set(PlanDesignQuery query)
        {
            base.Set(query);
            SchoolId = query.SchoolId;
            SchoolName = query.SchoolName;
            StageId = query.StageId;
            StageName = query.StageName;
            SubjectId = query.SubjectId;
            SubjectName = query.SubjectName;
        }

        public override void Reset()
        {
            base.Reset();
            SubjectId = 0;
            SubjectName = string.Empty;
            StageId = 0;
            StageName = string.Empty;
            SchoolId = 0;
            SchoolName = string.Empty;
        }

        public override bool IsSameWithDefault()
        {
            // Grade, school, stage and subject ids must all be 0.
            var result = base.IsSameWithDefault()
                         && SchoolId == 0
                         && StageId == 0
                         && SubjectId == 0;
            return result;
        }
    }

    public class SchoolCourseQuery : PlanDesignQuery
    {
        public int DradarelType;
        public string DradarelTypeName;

        public void Set(SchoolCourseQuery query)
        {
            base.Set(query);
            DradarelType = query.DradarelType;
            DradarelTypeName = query.DradarelTypeName;
        }

        public override void Reset()
        {
            // base.Reset has already cleared the school, stage and subject fields. They are
            // cleared again here, followed by this class's own type fields.
            base.Reset();
            SubjectId = 0;
            SubjectName = string.Empty;
            StageId = 0;
            StageName = string.Empty;
            SchoolId = 0;
            SchoolName = string.Empty;
            DradarelType = 0;
            DradarelTypeName = string.Empty;
        }

        public override bool IsSameWithDefault()
        {
            // The grade, school, stage and subject checks come through PlanDesignQuery, and this
            // adds the DradarelType check.
            var result = base.IsSameWithDefault()
                         && DradarelType == 0;
            return result;
        }
    }
}
