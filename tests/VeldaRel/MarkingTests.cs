using System.Collections.Generic;
using Newtonsoft.Json;
using VeldaRel.Business.Model;
using VeldaRel.Business.Upload;
using VeldaRel.Common.Const;
using VeldaRel.ViewModel.Answer;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// Teacher marking: the score list, the scores the server sends back, and leaving before they arrive.
    /// </summary>
    public class MarkingTests
    {
        [Fact]
        public void ScoreList_IndexIsTheScoreFromZeroToMax()
        {
            // The marking screen sends ScoreListBox.SelectedIndex as the score.
            var list = new ScoreListViewModel().ScoreList;

            // Scores run from 0 through MaxStudentScore inclusive, so there is one entry more than
            // the maximum.
            Assert.Equal(SiteConst.MaxStudentScore + 1, list.Count);
            for (var i = 0; i < list.Count; i++)
            {
                Assert.Equal(i, list[i].Score);
            }
        }

        [Fact]
        public void NotationScore_IsReadFromTheFirstEntryOfTheScoreList()
        {
            var models = JsonConvert.DeserializeObject<List<NotationModel>>(
                "[{\"StudentId\":7,\"NotationScoreList\":[{\"Score\":3},{\"Score\":1}]},{\"StudentId\":8,\"NotationScoreList\":[]}]");
            var vm = new TeacherAnnotaionListViewModel();
            vm.SetStudentList(new List<AnswerStudent> { new AnswerStudent { Id = 7, Name = "a" }, new AnswerStudent { Id = 8, Name = "b" } });

            vm.SetAnswerList(models);

            // Only the first NotationScoreList entry counts: 3, not 1.
            Assert.Equal(3, vm.Annotations[0].Score);
            // An empty score list gives -1.
            Assert.Equal(-1, vm.Annotations[1].Score);
        }

        [Fact]
        public void Upload_BeforeTheScoresLoad_ReportsNothingDone()
        {
            var uploader = new AnnotateUploader(1, 2, 3);
            AnnotateUploader.UploadResultType? result = null;
            uploader.UploadResult += (type, error) => result = type;

            // With a score of -1 and no data, Upload raises UploadResult with NoDone before it
            // returns.
            uploader.Upload(-1, null);

            Assert.Equal(AnnotateUploader.UploadResultType.NoDone, result);
        }
    }
}
