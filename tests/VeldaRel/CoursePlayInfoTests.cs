using VeldaRel.Views.Common.Play;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// The play info the player reuses from one course to the next.
    /// </summary>
    public class CoursePlayInfoTests
    {
        [Fact]
        public void Reset_AfterPreviewWithQuestions_ClearsPreviewAndQuestionCount()
        {
            var info = new CoursePlayInfo { IsPreview = true, QuestionCount = 3 };

            info.Reset();

            Assert.False(info.IsPreview);
            Assert.Equal(0, info.QuestionCount);
        }
    }
}
