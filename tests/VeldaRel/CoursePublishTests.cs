using System;
using VeldaRel.Business.CoursePublish;
using VeldaRel.Business.Enum;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// The publisher's choice of its first state.
    /// </summary>
    public class CoursePublishTests
    {
        [Fact]
        public void LocalCourseUploadStartsWithTheCloudCheck()
        {
            var publisher = new CoursePublisher();
            string firstStep = null;
            // The step is reported before it runs; stopping there keeps the native course engine out.
            publisher.UploadStep += step =>
            {
                firstStep = step;
                throw new OperationCanceledException();
            };

            Assert.Throws<OperationCanceledException>(() => publisher.UploadCourse(CourseSourceType.Local, null));

            Assert.Equal(new CheckCourseInfoState().Step, firstStep);
        }
    }
}
