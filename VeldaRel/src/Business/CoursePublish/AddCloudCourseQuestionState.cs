/*
 * Links the course to its question set in the cloud as one step of the CoursePublisher state
 * chain, then hands off to PublishClassState. Do keeps the publisher for the asynchronous callback
 * and sends the course guid with the guids of the local questions. The callback either reports
 * failure through the publisher or advances the chain.
 */
using System.Collections.Generic;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.CoursePublish
{
    public class AddCloudCourseQuestionState : ICoursePublisherState
    {
        private CoursePublisher _publisher;
        #region ICoursePublisherState Members

        public UploadPartType Status
        {
            get { return UploadPartType.AddCloudCourseQuestion; }
        }
        public double Progress { 
             get{return 0.8;}
        }

        public string Step
        {
            get { return "建立课件试题关系"; }
        }
        public void Do(CoursePublisher publisher)
        {
            _publisher = publisher;
            // The list comes from GetQuestionGuidList, so unsaved local questions that Find can no
            // longer locate are left out. An empty list skips the request entirely.
            IList<string> questionGuidList = publisher.GetAddCloudCourseQuestionGuidList();
            if (questionGuidList == null || questionGuidList.Count == 0)
            {
                publisher.Change(new PublishClassState());
                return;
            }
            DradarelCourseInfo courseInfo = publisher.CourseInfo() ;
            PostAddCloudCourseQuestionCommand(courseInfo.guid, questionGuidList);
        }

        private void PostAddCloudCourseQuestionCommand(string guid,IList<string> questionGuidList)
        {
            var cmd = new CommandOfAddCloudCourseQuestion() {UriParam = guid, DeliveryParam = questionGuidList};
            cmd.NotifyResult += AddCloudCourseQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void AddCloudCourseQuestion_NotifyResult(Command cmd)
        {
            // On failure the chain stops here, and the reported step is this state's status.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                _publisher.Notify(UploadResultType.Failed,cmd.GetErrorMessage());
                return;
            }
            _publisher.Change(new PublishClassState());
        }

        #endregion
    }
}
