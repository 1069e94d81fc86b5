using System.Collections.Generic;
using System.Linq;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// The filter windows bind each lower list to a member of the item chosen above it; the
    /// filter replies are read through the commands' own JSON handling.
    /// </summary>
    public class FilterModelTests
    {
        /// <summary>
        /// These subclasses only expose the protected HandleResponseContent, so replies can be fed
        /// in without a server.
        /// </summary>
        private class SchoolFilterCommand : CommandOfGetFilterByTeacherMySchoolCourse
        {
            public void Read(string json) { HandleResponseContent(json); }
        }

        private class StudentQuestionFilterCommand : CommandOfGetFilterByStudentQuestion
        {
            public void Read(string json) { HandleResponseContent(json); }
        }

        [Fact]
        public void SchoolCourseFilterReachesTheTypeOfTheChosenSubject()
        {
            var cmd = new SchoolFilterCommand();
            // The reply names the lists SchoolStageList and so on, while the model exposes them as
            // StageList, GradeList, SubjectList and TypeList.
            cmd.Read("{\"Success\":true,\"Result\":[{\"SchoolId\":3,\"SchoolName\":\"一中\",\"SchoolStageList\":[{\"SchoolStageId\":2,\"SchoolStageName\":\"初中\"," +
                     "\"GradeList\":[{\"GradeId\":7,\"GradeName\":\"七年级\",\"SubjectList\":[{\"SubjectId\":5,\"SubjectName\":\"数学\"," +
                     "\"TypeList\":[{\"TypeCode\":0,\"TypeName\":\"全部\"},{\"TypeCode\":3,\"TypeName\":\"作业单\"}]}]}]}]}]}");

            Assert.Equal(LoadResult.Successed, cmd.LoadResult);
            var school = ((IList<SchoolFilterModel>)cmd.Model)[0];
            // StageList, GradeList, SubjectList, TypeList: the paths SchoolCourseQueryWindow.xaml binds.
            var type = school.StageList[0].GradeList[0].SubjectList[0].TypeList[1];
            // TypeList keeps the server's order; index 1 is the second entry, TypeCode 3.
            Assert.Equal(3, type.TypeCode);
            Assert.Equal("作业单", type.TypeName);
        }

        [Fact]
        public void QuestionFilterTakesTheServersTypesElseTheLocalQuestionTypes()
        {
            var cmd = new StudentQuestionFilterCommand();
            // This reply has no school level and starts at the stages.
            cmd.Read("{\"Success\":true,\"Result\":[{\"SchoolStageId\":2,\"SchoolStageName\":\"初中\",\"GradeList\":[{\"GradeId\":7,\"GradeName\":\"七年级\"," +
                     "\"SubjectList\":[{\"SubjectId\":5,\"SubjectName\":\"数学\"},{\"SubjectId\":6,\"SubjectName\":\"语文\",\"TypeList\":[{\"TypeCode\":1,\"TypeName\":\"单项选择题\"}]}]}]}]}");

            Assert.Equal(LoadResult.Successed, cmd.LoadResult);
            // Grades, Subjects, Types: the paths QuestionQueryWindow.xaml binds.
            var subjects = ((IList<StageFilterModel>)cmd.Model)[0].Grades[0].Subjects;
            // A subject without a TypeList falls back to the fixed local question types, in this
            // order, the first one being QuestionType.None.
            var local = subjects[0].Types;
            Assert.Equal(new[] { "全部", "单项选择题", "多项选择题", "主观题", "单选投票题", "多选投票题", "调查题", "判断题", "不定项选择题", "综合题" },
                local.Select(t => t.TypeName));
            Assert.Equal((int)QuestionType.None, local[0].TypeCode);
            Assert.Equal((int)QuestionType.Subjective, local.Single(t => t.TypeName == "主观题").TypeCode);
            Assert.Equal((int)QuestionType.Comprehensive, local.Single(t => t.TypeName == "综合题").TypeCode);
            // A subject with a server TypeList exposes that same list instance as Types, not a
            // copy.
            Assert.Same(subjects[1].TypeList, subjects[1].Types);
        }
    }
}
