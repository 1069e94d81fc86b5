/*
 * Uploads the question at the head of the publisher's pending queue as a full cloud question tied
 * to the course, then loops back to UploadQuestionState for the next one. Only the first
 * sub-question supplies the answer, type and guid. The question's category and name, the
 * publisher's CourseId and the file URL from the question upload model complete the request.
 * Questions that report no sub-questions are logged and dropped from the queue without a request.
 * A successful post stores the returned info version on the question before it is dequeued.
 */
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Course;
using VeldaRel.Common.Config;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Params;
using VeldaRel.Log;

namespace VeldaRel.Business.CoursePublish
{
    public class AddQuestionState : ICoursePublisherState
    {
        private CoursePublisher _publisher;
        #region ICoursePublisherState Members

        public UploadPartType Status
        {
            get { return UploadPartType.AddQuestion; }
        }

        public double Progress
        {
            get { return 0.7; }
        }

        public string Step
        {
            get { return "添加课件试题"; }
        }

        public void Do(CoursePublisher publisher)
        {
            _publisher = publisher;
            UploadQuestionInfo info = publisher.FirstQuestionInfo();
            DradarelQuestion dradarelQuestion = info.DradarelQuestion;
            int questionCount = dradarelQuestion.GetSubQuestionCount();
            // A count of zero or below means there is no sub-question 0 to read. The entry is
            // removed so the loop does not stall on it, and the question is never sent.
            if( questionCount <= 0)
            {
                var log = string.Format("试题的SubQuestionCount==0,guid:{0},type:{1}", dradarelQuestion.QuestionGuid(),
                                        dradarelQuestion.Type());
                LogHelper.Write(log);
                publisher.RemoveUploadedQuestion();
                publisher.Change(new UploadQuestionState());
                return;
            }
            DradarelSubQuestionInfo subinfo = dradarelQuestion.GetSubQuestionInfo(0);
            DradarelCourseCategory category = dradarelQuestion.Category();
            string name = dradarelQuestion.Name();
            // CourseId is whatever the publisher holds at this point, either from the cloud check
            // or from AddCourseContentState. QuestionSourceFileUrl needs SetUploadQuestionModel to
            // have been called.
            PostAddCloudQuestionCommand(publisher.CourseId, publisher.QuestionSourceFileUrl(),
                                        (short) subinfo.objective_answer, subinfo.type, subinfo.guid, category.StudyStage,
                                        category.Grade, category.Subject, name);
        }

        private void PostAddCloudQuestionCommand(int courseId,string fileName,short answer,QuestionType type,string guid,int stagedId,int gradeId,int subjectId,string name)
        {
            // Guid and file name pass through DradarelStringConverter.GetUrlUtf8String; Name and
            // the numeric ids are sent unchanged.
            var cmd = new CommandOfAddCloudQuestion()
                {
                        DeliveryParam = new CloudQuestionParams()
                            {
                                CourseId= courseId,
                                RightAnswer = answer,
                                QuestionType = type,
                                TeacherId = UserConfigInfos.Instance().Id,
                                Guid = DradarelStringConverter.GetUrlUtf8String(guid),
                                FileName = DradarelStringConverter.GetUrlUtf8String(fileName),
                                SchoolStageId = stagedId,
                                GradeId = gradeId,
                                SubjectId = subjectId,
                                Name = name
                            }  
                };
            cmd.NotifyResult += AddCloudQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void AddCloudQuestion_NotifyResult(Command cmd)
        {
            // A failed post leaves the question at the head of the queue and ends the chain
            // through Notify.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                _publisher.Notify(UploadResultType.Failed, cmd.GetErrorMessage());
                return;
            }
            var model = (CloudQuestionIdAndVersionModel)cmd.Model;
            DradarelQuestion question = _publisher.FirstQuestionInfo().DradarelQuestion;
            question.SetMetadataVersion((int)model.InfoVersion);
            _publisher.RemoveUploadedQuestion();
            _publisher.Change(new UploadQuestionState());
        }

        #endregion
    }
}
