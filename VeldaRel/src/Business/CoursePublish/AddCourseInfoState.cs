/*
 * Sends the course's descriptive metadata (name, subject, stage, grade, tag and teacher id) to the
 * cloud only when the local info version differs from the one the cloud reported. Either way the
 * chain continues with UploadExtendInfoState. After a successful post, the cloud's new info
 * version is first written back to the local course, so an unchanged course skips this request on
 * its next upload.
 */
using System;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Config;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Model;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.CoursePublish
{
    public class AddCourseInfoState : ICoursePublisherState
    {
        private CoursePublisher _publisher;

        #region ICoursePublisherState Members

        public UploadPartType Status
        {
            get { return UploadPartType.AddCourseInfo; }
        }

        public double Progress
        {
            get { return 0.4; }
        }

        public string Step
        {
            get { return "添加课件信息"; }
        }

        public void Do(CoursePublisher publisher)
        {
            _publisher = publisher;
            DradarelCourseInfo courseInfo = publisher.CourseInfo();
            // IsSameCourseInfoVersion reads the cloud model stored by SetCourseInfoModel, so that
            // call must have happened earlier in the chain.
            if (!publisher.IsSameCourseInfoVersion())
                PostAddCourseInfoCommand(
                    courseInfo.name,
                    courseInfo.subject_type,
                    courseInfo.guid,
                    courseInfo.study_stage,
                    courseInfo.grade, courseInfo.tag);
            else
            {
                publisher.Change(new UploadExtendInfoState());
            }
        }
        private void PostAddCourseInfoCommand(string courseName,int subjectId,string guid,int stageId,int gradeId,string tag)
        {
            var param=new CloudCourseInfoParams(){
                Name = courseName,
                SubjectId = subjectId,
                Guid= guid,
                TeacherId = UserConfigInfos.Instance().Id,
                SchoolStageId = stageId,
                GradeId = gradeId,
                Tag=tag
            };
            var cmd = new CommandOfAddCloudCourseInfo(){DeliveryParam= param};
            cmd.NotifyResult += AddCourseInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void AddCourseInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                _publisher.Notify(UploadResultType.Failed,cmd.GetErrorMessage());
                return;
            }
            var model = (CloudCourseIdAndVersionModel)cmd.Model;
            // Storing InfoVersion locally makes the next comparison in Do match the cloud: if the
            // cloud returns 4, the local info version becomes 4.
            _publisher.SaveDradarelCourseInfoVersion((int)model.InfoVersion);
            _publisher.Change(new UploadExtendInfoState());
        }
       
        #endregion
    }
}
