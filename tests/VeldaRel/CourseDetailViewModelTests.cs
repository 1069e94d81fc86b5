using System;
using System.Collections.Generic;
using System.Linq;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Account;
using VeldaRel.ViewModel.Course;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// Course/resource details, publishing classes, evaluation and the student's course questions.
    /// </summary>
    public class CourseDetailViewModelTests
    {
        [Fact]
        public void CourseDetail_CloudModelThenClassList_ReplacesPublishedClasses()
        {
            var vm = new CourseDetailViewModel();
            // Tag "a,b" is split on commas into two tag items.
            vm.SetCourseDetailModel(new CourseDetailModel { Name = "n", Guid = "g", Tag = "a,b", ExtendVersion = 7 });
            var time = new DateTime(2020, 3, 4, 5, 6, 7);
            vm.AddPublishClassList(new List<ClassListModel> { new ClassListModel { Id = 1, CreateTime = time } });
            // A second class list replaces the first rather than being appended.
            vm.AddPublishClassList(new List<ClassListModel> { new ClassListModel { Id = 2, CreateTime = time } });

            Assert.True(vm.IsCloudCourse);
            Assert.Equal(new[] { "a", "b" }, vm.TagItems.Select(t => t.Tag));
            Assert.Equal(2, vm.Items.Single().Id);
            // Date shows only the day part of CreateTime, as yyyy-MM-dd.
            Assert.Equal("2020-03-04", vm.Items[0].Date);

            // Reset clears items, tags and the cloud flag so the same view model can show another
            // course.
            vm.Reset();
            Assert.Empty(vm.Items);
            Assert.Empty(vm.TagItems);
            Assert.False(vm.IsCloudCourse);
        }

        [Fact]
        public void ResourceDetail_CommentStatus_SetsModeAndScore()
        {
            var vm = new ResourceDetailViewModel();
            vm.SetPlanDesignDetailModel(new PlanDesignDetailModel { Id = 4, SchoolStageName = "初中", GradeName = "七年级", SubjectName = "数学" });
            vm.SetCourseCommentInfoModel(new CourseCommentStatusModel { IsCommented = true, IsOpen = 3, Average = 4.5 });

            // CategoryName joins stage, grade and subject names with no separator.
            Assert.Equal("初中七年级数学", vm.CategoryName);
            // IsOpen 3 maps to CommentMode.Forbid, and the double Average 4.5 becomes the decimal
            // RatingScore.
            Assert.Equal(CommentMode.Forbid, vm.Mode);
            Assert.Equal(4.5m, vm.RatingScore);

            vm.Reset();
            Assert.False(vm.IsComment);
            Assert.Equal(0, vm.Id);
        }

        [Fact]
        public void PublishClassList_KeepsFixedClassesAndAddsNewOnce()
        {
            var vm = new PublishClassListViewModel();
            var published = new DateTime(2021, 1, 2);
            vm.SetFixedClassList(new List<PublishClassInfos> { new PublishClassInfos { Id = 1, CreateTime = published } });
            // A null list leaves the fixed classes as they were rather than clearing them.
            vm.SetFixedClassList(null);
            vm.AddPublishClassList(new List<ClassInfosViewModel> { new ClassInfosViewModel { Id = 1 }, new ClassInfosViewModel { Id = 2 } });

            var list = vm.GetClassList();
            // Class 1 is both fixed and newly added yet appears once, keeping its fixed publish
            // time.
            Assert.Equal(new[] { 1, 2 }, list.Select(t => t.ClassId));
            Assert.Equal(published, list[0].PublishTime);
            // Adding classes never grows FixedItems.
            Assert.Single(vm.FixedItems);
        }

        [Fact]
        public void SubmitEvaluation_ForbiddenComment_SendsScoresOnly()
        {
            var vm = new SubmitEvaluationViewModel();
            vm.Set(new List<CouresCommentTypeModel> { new CouresCommentTypeModel { Id = 9, Name = "清晰" } });
            vm.Items[0].Score = 4;
            vm.Content = " good ";

            // Content is trimmed before it is sent.
            Assert.Equal("good", vm.ToParams().Content);
            vm.SetCommentMode(CommentMode.Forbid);
            var param = vm.ToParams();
            // In Forbid mode the text goes out as an empty string, while the scores are still
            // sent.
            Assert.Equal(string.Empty, param.Content);
            Assert.Equal(9, param.ScoreDetail.Single().Id);
            Assert.Equal(4, param.ScoreDetail[0].Score);
        }

        [Fact]
        public void SubjectCourseDetail_AnsweredQuestion_MakesListViewOnly()
        {
            var vm = new SubjectCourseDetailViewModel();
            vm.Add(new List<AnswerListModel>
            {
                new AnswerListModel { Id = 1, Answer = 2, RightAnswer = 2, AnswerId = 5 },
                new AnswerListModel { Id = 2, Answer = 1, RightAnswer = 3 },
                new AnswerListModel { Id = 3 }
            });

            // Equal Answer and RightAnswer give Right, unequal give Failed, and no Answer gives
            // NotAnswered.
            Assert.Equal(new[] { AnswerResult.Right, AnswerResult.Failed, AnswerResult.NotAnswered }, vm.Items.Select(t => t.AnswerResult));
            // Index is the zero-based position in the list.
            Assert.Equal(2, vm.Items[2].Index);
            // Any answered question makes the whole list read-only; AnsweredQuestionCount is 1
            // here although two items carry an Answer.
            Assert.False(vm.CanAnswer);
            Assert.Equal(1, vm.AnsweredQuestionCount);

            // ResetQuestions clears the read-only state, and Index restarts at 0 for the next
            // list.
            vm.ResetQuestions();
            vm.Add(new List<AnswerListModel> { new AnswerListModel { Id = 4 } });
            Assert.True(vm.CanAnswer);
            Assert.Equal(0, vm.Items[0].Index);
        }

        [Fact]
        public void SubjectCourseList_ItemsCarryClassTypeIntoDetail()
        {
            var list = new SubjectCourseListViewModel();
            list.AddCourseList(new List<ClassCourseListOfStudentModel> { new ClassCourseListOfStudentModel { Id = 8, AnswerCount = 2 } }, ClassTypeCode.Trial);
            var detail = new SubjectCourseDetailViewModel();
            detail.SetSubjectCoursesInfos(list.Items[0]);

            // The first page added makes PageIndex 1.
            Assert.Equal(1, list.PageIndex);
            // The class type passed to AddCourseList, the course Id and AnswerCount all reach the
            // detail through the list item.
            Assert.Equal(ClassTypeCode.Trial, detail.ClassType);
            Assert.Equal(8, detail.CourseId);
            Assert.Equal(2, detail.AnsweredQuestionCount);
        }
    }
}
