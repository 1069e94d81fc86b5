/*
 * Opens the upload of a local course by asking the cloud what it already holds for this course and
 * its questions, then picks the next state from the answer. Do may ask the user whether to
 * continue when some local questions can no longer be found, then sends the course guid, the
 * remaining question guids and the teacher id. The callback stores the cloud answer on the
 * publisher, which also builds the pending question queue. It asks for confirmation before
 * overwriting a changed cloud course, then continues with DelQuestionState when the cloud lists
 * questions to delete, or with UploadCourseContentState otherwise.
 */
using System.Collections.Generic;
using System.Windows;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Bridger;
using VeldaRel.Common.Config;
using VeldaRel.Business.Params;
using VeldaRel.Bridger.Course;

namespace VeldaRel.Business.CoursePublish
{
    /// <summary>
    /// First step for a local course's upload: asks the cloud what already exists for this lesson and
    /// its questions.
    /// </summary>
    public class CheckCourseInfoState : ICoursePublisherState
    {
        CoursePublisher _publisher;
        #region ICoursePublisherState Members

        public UploadPartType Status
        {
            get { return UploadPartType.GetCourseInfo; }
        }

        public double Progress
        {
            get { return 0; }
        }

        public string Step
        {
            get { return "检查课件信息"; }
        }

        public void Do(CoursePublisher publisher)
        {
            _publisher = publisher;
            DradarelCourseInfo courseInfo = publisher.CourseInfo();
            // GetQuestionGuidList sets HasNullQuestion as a side effect, so it has to run before
            // the check below.
            IList<string> _questionGuidList = publisher.GetQuestionGuidList();
            if(publisher.HasNullQuestion)
            {
                MessageBoxResult messageBoxResult = MessageBox.Show(Application.Current.MainWindow, "包含的本地试题已经被删除！\n是否仍然上传？", "提示", MessageBoxButton.YesNo);
                if(messageBoxResult == MessageBoxResult.No)
                {
                    // Declining cancels with an empty message, and no request is sent.
                    publisher.Notify(UploadResultType.Cancel, "");
                    return;
                }
            }
            PostGetCourseInfoCommand(courseInfo.guid, _questionGuidList);
        }

        private void PostGetCourseInfoCommand(string guid,IList<string> questionGuidList)
        {
            var cmd = new CommandOfGetCloudCourseInfo()
                {
                        DeliveryParam = new CheckCourseInfoParams()
                            {
                                Guid = guid,
                                QuestionGuidList = questionGuidList,
                                TeacherId = UserConfigInfos.Instance().Id
                            }
                };
            cmd.Do(CommandManagerType.Business,GetCourseInfo_NotifyResult);
        }
        private void GetCourseInfo_NotifyResult(Command cmd)
        {
            if(cmd.LoadResult == LoadResult.Failed)
            {
                _publisher.Notify(UploadResultType.Failed, cmd.GetErrorMessage());
                return;
            }
            _publisher.SetCourseInfoModel((CloudCourseInfoModel) cmd.Model);
            // A CourseId above zero means the cloud already has this course. The overwrite prompt
            // appears only if CourseHasChanged finds a version difference, pending questions or
            // deletions; an unchanged existing course goes on without asking.
            if (_publisher.CourseId > 0)
            {
                if (_publisher.CourseHasChanged())
                {
                    var result = MessageBox.Show(Application.Current.MainWindow, "云端已存在该课件，是否需要覆盖上传？", "提示", MessageBoxButton.YesNo);
                    if(result != MessageBoxResult.Yes)
                    {
                        _publisher.Notify(UploadResultType.Cancel, "上传被取消");
                        return;
                    }
                }
            }
            _publisher.Change(_publisher.IsHasDelQuestions() ? (ICoursePublisherState)new DelQuestionState(_publisher.CourseId, _publisher.DelQuestions()) : new UploadCourseContentState());
        }

        #endregion
    }
}
