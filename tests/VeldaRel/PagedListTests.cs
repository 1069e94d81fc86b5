using Newtonsoft.Json;
using VeldaRel.Business.Model;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// One page of a server list reply and the paging figures derived from it.
    /// </summary>
    public class PagedListTests
    {
        [Fact]
        public void PagedList_ReadFromServerReply_CountsPagesAndItems()
        {
            const string json = "{\"PageIndex\":2,\"PageSize\":10,\"TotalCount\":21,\"Items\":[" +
                                "{\"Id\":7,\"CreateTime\":\"2016-03-01T08:30:00\",\"QuestionId\":3,\"Guid\":\"g-7\",\"Name\":\"q\"}]}";

            var page = JsonConvert.DeserializeObject<PagedList<WrongQuestionListModel>>(json);

            // 21 items at 10 per page round up to 3 pages; CurrentPageSize counts the Items in
            // this reply only.
            Assert.Equal(3, page.TotalPageCount);
            Assert.Equal(1, page.CurrentPageSize);
            Assert.Equal(2, page.PageIndex);
            Assert.Equal(7, page.Items[0].Id);
            Assert.Equal("g-7", page.Items[0].Guid);
            // A CreateTime without an offset is read as written, hour 8.
            Assert.Equal(8, page.Items[0].CreateTime.Hour);
        }

        [Theory]
        [InlineData(0, 10, 0)]
        [InlineData(20, 10, 2)]
        [InlineData(1, 10, 1)]
        public void PagedList_TotalPageCount_RoundsUp(long totalCount, long pageSize, int pages)
        {
            var page = new PagedList<WrongQuestionListModel> { TotalCount = totalCount, PageSize = pageSize };

            Assert.Equal(pages, page.TotalPageCount);
            // Without items, CurrentPageSize is 0.
            Assert.Equal(0, page.CurrentPageSize);
        }
    }
}
