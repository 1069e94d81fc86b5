using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Other;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// The course evaluation records: a refresh starts the paging again.
    /// </summary>
    public class EvaluationRecordListTests
    {
        [Fact]
        public void ResetEvaluationRecord_AfterTwoPages_NextRequestIsPage2()
        {
            var vm = new EvaluationRecordListViewModel();
            vm.Add(new[] { new CourseCommentListModel { Content = "a" } });
            vm.Add(new[] { new CourseCommentListModel { Content = "b" } });

            vm.ResetEvaluationRecord();
            vm.Add(new[] { new CourseCommentListModel { Content = "c" } });

            Assert.Equal("c", Assert.Single(vm.Items).Comment);
            // One page has been loaded since the reset, so PageIndex is 1 and the next request
            // asks for page 2.
            Assert.Equal(2, vm.PageIndex + 1);
        }
    }
}
