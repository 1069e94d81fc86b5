/*
 * Course-content upload step, reported at progress 0.2. If the publisher reports a different
 * content version, the content zip is uploaded, its result model is stored on the publisher, and
 * the flow moves to AddCourseContentState. If the versions match, both the upload and that step
 * are skipped and the publisher goes straight to AddCourseInfoState.
 */
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.CoursePublish
{
    /// <summary>
    /// 说明：上传课件内容处理状态
    /// </summary>
    public class UploadCourseContentState : ICoursePublisherState
    {
        private CoursePublisher _publisher;

        public UploadPartType Status
        {
            get { return UploadPartType.UploadCourseContent; }
        }

        public double Progress
        {
            get { return 0.2; }
        }

        public string Step
        {
            get { return "上传课件内容"; }
        }

        public void Do(CoursePublisher publisher)
        {
            _publisher = publisher;

            if (!publisher.IsSameCourseContentVersion())
            {
                PostUploadCourseCommand(publisher.ContentZipFile());
            }
            else
            {
                _publisher.Change(new AddCourseInfoState());
            }
        }

        private void PostUploadCourseCommand(string path)
        {
            // The zip file path is the whole payload of the upload command.
            var cmd = new CommandOfUploadCourse { DeliveryParam = path };
            cmd.NotifyResult += UploadCourse_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A failure stops here and passes the error message to the publisher. On success, Model is
        /// cast to UploadCourseModel, which throws if the command returns another type.
        /// </summary>
        private void UploadCourse_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                _publisher.Notify(UploadResultType.Failed, cmd.GetErrorMessage());
                return;
            }

            _publisher.SetUploadCourseModel((UploadCourseModel)cmd.Model);
            _publisher.Change(new AddCourseContentState());
        }
    }
}
