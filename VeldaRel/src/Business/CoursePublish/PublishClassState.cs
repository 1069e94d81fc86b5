/*
 * Final publishing step of the course publisher state machine, reported at progress 0.9. It first
 * calls the publisher's MoveCourseFromAssociateCourseManager. If the publisher is publishing, it
 * sends the course id and class list to the server with one of two commands, chosen by whether
 * this is a resource publish. If it is not publishing, or once that command succeeds, the
 * publisher switches to CompeletedState.
 */
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;

namespace VeldaRel.Business.CoursePublish
{
    /// <summary>
    /// 说明：发布课件到班级处理状态
    /// </summary>
    public class PublishClassState : ICoursePublisherState
    {
        /// <summary>
        /// Kept from Do so the asynchronous result handler can reach the publisher that started
        /// this step.
        /// </summary>
        private CoursePublisher _publisher;

        public UploadPartType Status
        {
            get { return UploadPartType.PublishClass; }
        }

        public double Progress
        {
            get { return 0.9; }
        }

        public string Step
        {
            get { return "发布课件到班级"; }
        }

        public void Do(CoursePublisher publisher)
        {
            _publisher = publisher;
            // Called before the IsPublish check, so it runs whether or not the course goes on to
            // be published to classes.
            publisher.MoveCourseFromAssociateCourseManager();
            if (publisher.IsPublish())
            {
                PostPublishCourseToClassListCommand();
            }
            else
            {
                publisher.Change(new CompeletedState());
            }
        }

        private void PostPublishCourseToClassListCommand()
        {
            // Non-resource publishes use the cloud-course command. Resource publishes use the
            // school-course command, which also carries the current user's account id from
            // UserConfigInfos.
            if (!_publisher.IsResourcePublish())
            {
                CommandOfAddCloudCourseToClassList cmd = new CommandOfAddCloudCourseToClassList
                {
                    DeliveryParam = new AddCourseToClassListParams
                    {
                        CourseId = _publisher.CourseId,
                        ClassTimeList = _publisher.ClassList
                    }
                };
                cmd.NotifyResult += PublishCourseToClassList_NotifyResult;
                BusinessCommandManager.Start(cmd);
            }
            else
            {
                CommandOfAddSchoolCourseToClassList cmd = new CommandOfAddSchoolCourseToClassList
                {
                    DeliveryParam = new AddCourseToSchoolClassListParams
                    {
                        AccountId = UserConfigInfos.Instance().Id,
                        CourseId = _publisher.CourseId,
                        ClassTimeList = _publisher.ClassList
                    }
                };
                cmd.NotifyResult += PublishCourseToClassList_NotifyResult;
                BusinessCommandManager.Start(cmd);
            }
        }

        /// <summary>
        /// Shared by both commands. On failure the publisher gets the command's error message and
        /// stays in this state; only success moves it to CompeletedState.
        /// </summary>
        void PublishCourseToClassList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                _publisher.Notify(UploadResultType.Failed, cmd.GetErrorMessage());
                return;
            }
            _publisher.Change(new CompeletedState());
        }
    }
}
