/*
 * Final state of the chain: it reports full progress and raises a successful completion through
 * the publisher with an empty message.
 */
namespace VeldaRel.Business.CoursePublish
{
    public class CompeletedState : ICoursePublisherState
    {
        #region ICoursePublisherState Members

        public UploadPartType Status
        {
            get { return UploadPartType.Compeleted; }
        }

        public double Progress
        {
            get { return 1; }
        }

        public string Step
        {
            get {return "完成上传"; }
        }

        public void Do(CoursePublisher publisher)
        {
            publisher.Notify(UploadResultType.Succeed, string.Empty);
        }

        #endregion
    }
}
