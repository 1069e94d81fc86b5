/*
 * Uploads the metadata of the question at the head of the publisher's pending queue, then returns
 * to UploadQuestionState. Together they form a loop that drains the queue one question per pass.
 * The question's guid, category (stage, grade, subject) and name are sent with the current teacher
 * id. On success the cloud's info version is stored on the question and the head entry is removed.
 */
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Course;
using VeldaRel.Common.Config;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.CoursePublish
{
    public class AddQuestionInfoState : ICoursePublisherState
    {
        private CoursePublisher _publisher;
        #region ICoursePublisherState Members

        public UploadPartType Status
        {
            get { return UploadPartType.AddQuestionInfo; }
        }

        public double Progress
        {
            get { return 0.7; }
        }

        public string Step
        {
            get { return "添加试题信息"; }
        }

        public void Do(CoursePublisher publisher)
        {
            _publisher = publisher;
            // FirstQuestionInfo indexes the queue at 0, so this state must only be entered while
            // HasNeedUploadQuestions is true.
            UploadQuestionInfo info = publisher.FirstQuestionInfo();
            DradarelQuestion dradarelQuestion = info.DradarelQuestion;
            string guid = dradarelQuestion.QuestionGuid();
            DradarelCourseCategory category = dradarelQuestion.Category();
            string name = dradarelQuestion.Name();
            PostAddCloudQuestionInfoCommand(guid, category.StudyStage, category.Grade, category.Subject, name);
        }

        private void PostAddCloudQuestionInfoCommand(string guid,int stagedId,int gradeId,int subjectId,string name)
        {
            var cmd = new CommandOfAddCloudQuestionInfo()
                {
                        DeliveryParam = new CloudQuestionInfoParams()
                            {
                                Guid = guid,
                                TeacherId = UserConfigInfos.Instance().Id,
                                SchoolStageId = stagedId,
                                GradeId = gradeId,
                                SubjectId = subjectId,
                                Name = name
                            } 
                };
            cmd.NotifyResult += AddCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void AddCloudQuestionInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                _publisher.Notify(UploadResultType.Failed, cmd.GetErrorMessage());
                return;
            }
            var model = (CloudQuestionIdAndVersionModel)cmd.Model;
            // The head is read again here rather than kept from Do. The entry updated and removed
            // is the one whose metadata was posted only as long as the queue is not changed while
            // the command runs.
            DradarelQuestion question=_publisher.FirstQuestionInfo().DradarelQuestion;
            question.SetMetadataVersion((int)model.InfoVersion);
            // The entry is removed only on success, so after a failed post the question stays at
            // the head of the queue.
            _publisher.RemoveUploadedQuestion();
            _publisher.Change(new UploadQuestionState());
        }

        #endregion
    }
}
