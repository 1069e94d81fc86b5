using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Answer;
using VeldaRel.ViewModel.Total;
using VeldaRel.Views.Student.MyClass;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// Answer statistics, marking and homework submission rules of the class screens.
    /// </summary>
    public class ClassAnswerViewModelTests
    {
        [Fact]
        public void HtmlAnswerResult_ReadsFirstAnswerOfSavedPage()
        {
            // Only the first element of Data is read; a non-zero Objective makes it answered.
            var result = new HtmlAnswerResult("{\"Success\":true,\"Data\":[{\"Id\":\"q\",\"UserData\":\"15\",\"Items\":[{\"No\":1,\"Objective\":4}]}]}");

            Assert.True(result.Suc);
            Assert.Equal("15", result.AnswerData.UserData);
            Assert.True(result.AnswerData.IsAnswered());
            // Data holds the answer JSON text as well as the parsed AnswerData.
            Assert.Contains("\"UserData\":\"15\"", result.Data);
        }

        [Fact]
        public void HtmlAnswerResult_FailedOrEmptyPage_IsNotSuc()
        {
            Assert.False(new HtmlAnswerResult("{\"Success\":false,\"Data\":null}").Suc);
            // Suc needs Success true and a first answer with at least one item; an empty Items
            // list counts as failed too.
            Assert.False(new HtmlAnswerResult("{\"Success\":true,\"Data\":[{\"Items\":[]}]}").Suc);
        }

        [Fact]
        public void QuestionTotalDetail_GroupsStudentsByAnswer()
        {
            var vm = new QuestionTotalDetailViewModel();
            vm.Add(new List<ClassCourseQuestionStatDetailModel>
            {
                new ClassCourseQuestionStatDetailModel { Answer = 1, StudentId = 5, StudentName = "a" },
                new ClassCourseQuestionStatDetailModel { Answer = -2, StudentId = 6, StudentName = "b" },
                new ClassCourseQuestionStatDetailModel { Answer = 1, StudentId = 7, StudentName = "c" }
            });

            // Two distinct answers give two groups; answer 1 comes first here, holding students 5
            // and 7 in input order.
            Assert.Equal(2, vm.Items.Count);
            Assert.Equal(new[] { 5, 7 }, new[] { vm.Items[0].StudentItems[0].Id, vm.Items[0].StudentItems[1].Id });
            // A negative answer, -2 here, marks the student as not having answered.
            Assert.False(vm.Items[1].StudentItems[0].IsAnswer);
        }

        [Fact]
        public void TestTotal_TurnsPercentIntoRatio()
        {
            var vm = new TestTotalViewModel();
            vm.Add(new List<ClassCourseQuestionStatListModel>
            {
                new ClassCourseQuestionStatListModel { QuestionId = 3, BigQuestionNo = 1, ResponseRate = 80, AccurateRate = 50 },
                new ClassCourseQuestionStatListModel { QuestionId = 4, BigQuestionNo = 2, ResponseRate = 100 }
            });

            var list = vm.GetTotalInfoList();
            // Rates arrive as percentages: 80 becomes 0.8 and 50 becomes 0.5, compared to three
            // decimals.
            Assert.Equal(0.8, list[0].AnswerRatio, 3);
            Assert.Equal(0.5, list[0].CorrentRatio, 3);
            // Rows keep their input order, and QuestionId becomes Id; a missing AccurateRate is
            // accepted.
            Assert.Equal(4, list[1].Id);
        }

        [Fact]
        public void AnswerQuestions_SubmitsAnsweredItemsAndNamesTheRest()
        {
            var vm = new AnswerQuestionsViewModel();
            vm.Add(new List<TestAnswerInfos>
            {
                new TestAnswerInfos { QuestionId = 1, BigQuestionNo = 1, QuestionType = QuestionType.SingleChoice, Answer = 2 },
                new TestAnswerInfos { QuestionId = 2, BigQuestionNo = 2 },
                new TestAnswerInfos { QuestionId = 3, BigQuestionNo = 3 }
            });

            Assert.True(vm.HasSubmitItems());
            // Unanswered items are named by BigQuestionNo, joined with 、 into one line that ends
            // in a newline.
            Assert.Equal("第2、3题未作答。\n", vm.DonotAnswerCanBeSubmittedItemsString());
            var submit = vm.GetSubmitAnswerItems();
            // Only the answered SingleChoice item is submitted, carrying its Answer value 2.
            Assert.Single(submit);
            Assert.Equal(2, submit[0].Answer);
            // Only answered big questions are counted: 1 of 3.
            Assert.Equal(1, vm.GetAnswerBigNoCount());
        }
    }
}
