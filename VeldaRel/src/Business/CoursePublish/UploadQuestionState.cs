/*
 * Question upload step, reported at progress 0.6, which acts on the first of the publisher's
 * pending questions. A question that has all its info and is an app question type has its zip
 * uploaded, and the flow then moves to AddQuestionState. Any other pending question goes to
 * AddQuestionInfoState, and with no pending questions the flow continues to
 * AddCloudCourseQuestionState.
 */
using VeldaRel.Bridger;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.CoursePublish
{
    /// <summary>
    /// 说明：上传课件试题处理状态
    /// </summary>
    public class UploadQuestionState : ICoursePublisherState
    {
        private CoursePublisher _publisher;

        public UploadPartType Status
        {
            get { return UploadPartType.UploadQuestion; }
        }

        public double Progress
        {
            get { return 0.6; }
        }

        public string Step
        {
            get { return "上传课件试题"; }
        }

        public void Do(CoursePublisher publisher)
        {
            _publisher = publisher;

            if (publisher.HasNeedUploadQuestions())
            {
                // FirstQuestionInfo is only reached after HasNeedUploadQuestions returns true, so
                // there is a pending question to read.
                UploadQuestionInfo info = publisher.FirstQuestionInfo();
                bool hasAllInfo = info.AllInfo;
                DradarelQuestion question = info.DradarelQuestion;

                // Both conditions are needed for a direct upload. When AllInfo is false,
                // IsAppQuestionType is not called and the info step runs instead.
                if (hasAllInfo && question.IsAppQuestionType())
                {
                    string path = question.QuestionZipFile();
                    PostUploadQuestionCommand(path);
                }
                else
                {
                    publisher.Change(new AddQuestionInfoState());
                }
            }
            else
            {
                publisher.Change(new AddCloudCourseQuestionState());
            }
        }

        private void PostUploadQuestionCommand(string path)
        {
            var cmd = new CommandOfUploadQuestion { DeliveryParam = path };
            cmd.NotifyResult += UploadQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void UploadQuestion_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                _publisher.Notify(UploadResultType.Failed, cmd.GetErrorMessage());
                return;
            }
            // The result is stored as an UploadCourseModel, the same model type the course-content
            // upload returns. A failed upload returns above without changing state.
            _publisher.SetUploadQuestionModel((UploadCourseModel)cmd.Model);
            _publisher.Change(new AddQuestionState());
        }
    }
}
