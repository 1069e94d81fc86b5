/*
 * Posts the course's extension package reference to the cloud. The request carries the course
 * guid, the extension guid and entry count from the local extension info, and the uploaded file
 * URL held by the publisher. On success the returned extension version is saved on the local
 * course and the chain moves to UploadQuestionState. On failure the publisher reports this step as
 * failed.
 */
using System;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Bridger;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.CoursePublish
{
    public class AddExtendInfoState : ICoursePublisherState
    {
        private CoursePublisher _publisher;

        #region ICoursePublisherState Members

        public UploadPartType Status
        {
            get { return UploadPartType.AddExtendInfo; }
        }

        public double Progress
        {
            get { return 0.5; }
        }

        public string Step
        {
            get { return "添加课件扩展信息"; }
        }

        public void Do(CoursePublisher publisher)
        {
            _publisher = publisher;
            DradarelCourseInfo courseInfo = publisher.CourseInfo();
            DradarelCourseExtInfo extInfo = publisher.ExtInfo();
            // ExtSourceFileUrl reads the model passed to SetUploadCourseExtInfoModel, so that call
            // has to happen before this state runs.
            PostAddCourseExtendInfoCommand(courseInfo.guid, extInfo.Guid(), publisher.ExtSourceFileUrl(), extInfo.Count());
        }

        private void PostAddCourseExtendInfoCommand(string guid, string extGuid, string fileName, int extendNum)
        {
            var cmd = new CommandOfAddCloudCourseExtendInfo()
                {
                    DeliveryParam = new CloudCourseExtendInfoParams()
                        {
                            Guid = guid,
                            ExtendFileName = fileName,
                            ExtendGuid = extGuid,
                            ExtendNum = extendNum
                        }
                };
            cmd.NotifyResult += AddCourseExtendInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void AddCourseExtendInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                _publisher.Notify(UploadResultType.Failed, cmd.GetErrorMessage());
                return;
            }
            var model = (CloudCourseIdAndVersionModel) cmd.Model;
            // Saving the version lets IsSameCourseExtendVersion and CourseHasChanged treat the
            // extension as unchanged on the next upload, as long as the cloud still reports the
            // same number.
            _publisher.SaveDradarelCourseExtendInfoVersion((int) model.ExtendVersion);
            _publisher.Change(new UploadQuestionState());
        }

        #endregion
    }
}
