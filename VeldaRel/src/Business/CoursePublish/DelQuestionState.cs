/*
 * Removes from the cloud course the questions that the cloud check reported for deletion, then
 * continues with UploadCourseContentState. The course id and id list are fixed at construction
 * from the publisher's values at that moment. Do keeps the publisher for the asynchronous
 * callback, which either reports failure for this step or moves on.
 */
using System.Collections.Generic;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.CoursePublish
{
    public class DelQuestionState : ICoursePublisherState
    {
        private CoursePublisher _publisher;
        private readonly int _courseId;
        private readonly IList<int> _delQuestionIdList;
        #region ICoursePublisherState Members

        /// <summary>
        /// Keeps the list reference as passed; CheckCourseInfoState passes the list from the cloud
        /// answer.
        /// </summary>
        public DelQuestionState(int courseId,IList<int> delQuestionIdList)
        {
            _courseId = courseId;
            _delQuestionIdList = delQuestionIdList;
        }
        public UploadPartType Status
        {
            get { return UploadPartType.DelQuestion; }
        }
        public double Progress { 
             get{return 0.1;}
        }

        public string Step
        {
            get { return "删除试题"; }
        }
        public void Do(CoursePublisher publisher)
        {
            _publisher = publisher;
            PostDelCloudCourseQuestionListCommand(_courseId, _delQuestionIdList);
        }

        private void PostDelCloudCourseQuestionListCommand(int id, IList<int> questionIdList)
        {
            var cmd = new CommandOfDelCloudCourseQuestionList()
                {
                        DeliveryParam = new DelCloudCourseQuestionParams()
                            {
                                CourseId = id,
                                QuestionIdList = questionIdList
                            }
                };
            cmd.NotifyResult += DelCloudCourseQuestionList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void DelCloudCourseQuestionList_NotifyResult(Command cmd)
        {
            // A failed deletion stops the chain before any content is uploaded.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                _publisher.Notify(UploadResultType.Failed,cmd.GetErrorMessage());
                return;
            }
            _publisher.Change(new UploadCourseContentState());
        }

        #endregion
    }
}
