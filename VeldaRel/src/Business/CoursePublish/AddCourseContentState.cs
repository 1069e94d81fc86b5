/*
 * Uploads the course content record and records the id the cloud assigns to it. Do takes the
 * course guid, duration and content type from the local course, and the picture, video and source
 * file URLs from the publisher's UploadCourseModel, which must be set beforehand. The callback
 * stores the returned course id and content version on the publisher and the local course, then
 * moves to AddCourseInfoState.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Common.Config;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Model;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.CoursePublish
{
    public class AddCourseContentState : ICoursePublisherState
    {
        private CoursePublisher _publisher;
        #region ICoursePublisherState Members

        public UploadPartType Status
        {
            get { return UploadPartType.AddCourseContent; }
        }
        public double Progress { 
             get{return 0.3;}
        }

        public string Step
        {
            get { return "添加课件内容"; }
        }
        public void Do(CoursePublisher publisher)
        {
            _publisher = publisher;
            DradarelCourseInfo courseInfo=publisher.CourseInfo() ;
            PostAddCourseContentCommand(courseInfo.guid, courseInfo.duration, publisher.UploadCourseModel.PicUrl, publisher.UploadCourseModel.VideoUrl, publisher.UploadCourseModel.SourceFileUrl, courseInfo.content_type);
        }

        private void PostAddCourseContentCommand(string guid,int duration,string picUrl,string videoUrl,string sourceFileUrl, DradarelCourseContentType type)
        {
            // Duration uses integer division, so 90500 becomes 90 and any remainder under 1000 is
            // dropped.
            var course = new CloudCourseContentParams()
                {
                    Duration = duration/1000,
                    Guid = guid,
                    ThumbFileName = picUrl,
                    StreamFileName = videoUrl,
                    FileName = sourceFileUrl,
                    Type = type,
                    TeacherId = UserConfigInfos.Instance().Id
                };
            var cmd = new CommandOfAddCloudCourseContent(){DeliveryParam= course};
            cmd.NotifyResult += AddCourseContent_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void AddCourseContent_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                _publisher.Notify(UploadResultType.Failed,cmd.GetErrorMessage());
                return;
            }
            var model = (CloudCourseIdAndVersionModel)cmd.Model;
            // CourseId on the publisher is updated before the local save, so later steps see the
            // new id even when the save below fails.
            _publisher.SetCloudCourseIdAndVersionModel(model);
            _publisher.SaveDradarelCourseVersion((int)model.Version);
            // SaveDradarelCourseId returns the local save result, and any non-zero value counts as
            // failure. When the publisher has no local course it returns 0 and the chain
            // continues.
            if (_publisher.SaveDradarelCourseId(model.CourseId) != 0)
            {
                _publisher.Notify(UploadResultType.Failed, "保存课件信息失败。\n");
                return;
            }
            _publisher.Change(new AddCourseInfoState());
        }

        #endregion
    }
}
