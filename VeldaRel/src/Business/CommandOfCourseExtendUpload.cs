/*
 * Three POST commands that register parts of an uploaded cloud course: its content, its general
 * info and an extend file. The info and extend commands derive from the content command. Each
 * replaces Uid, Uri and PostParam but inherits the reply handling, which reads
 * ClientResult<CloudCourseIdAndVersionModel> through HandleRequestResult. Each PostParam builds a
 * new params object from DeliveryParam.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Business.Params;

namespace VeldaRel.Business
{
    /// <summary>
    /// 新增课件内容
    /// </summary>
    public class CommandOfAddCloudCourseContent : Command
    {
        public CommandOfAddCloudCourseContent()
        {
            this.Uid = 60;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/AddCloudCourseContent";
        }

        public override object PostParam()
        {
            CloudCourseContentParams cp = (CloudCourseContentParams)this.DeliveryParam;
            // File names and Guid pass through GetUrlUtf8String, while Duration, Type and
            // TeacherId are copied as they are; DeliveryParam stays unchanged.
            CloudCourseContentParams cp2 = new CloudCourseContentParams
            {
                Duration = cp.Duration,
                Guid = DradarelStringConverter.GetUrlUtf8String(cp.Guid),
                ThumbFileName = DradarelStringConverter.GetUrlUtf8String(cp.ThumbFileName),
                StreamFileName = DradarelStringConverter.GetUrlUtf8String(cp.StreamFileName),
                FileName = DradarelStringConverter.GetUrlUtf8String(cp.FileName),
                Type = cp.Type,
                TeacherId = cp.TeacherId
            };
            return cp2;
        }

        protected override void HandleResponseContent(string json)
        {
            // The subclasses do not override this, so all three replies must fit
            // ClientResult<CloudCourseIdAndVersionModel>.
            ClientResult<CloudCourseIdAndVersionModel> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<CloudCourseIdAndVersionModel>>(json);
            this.HandleRequestResult(result);
        }

    }

    /// <summary>
    /// 新增课件信息
    /// </summary>
    public class CommandOfAddCloudCourseInfo : CommandOfAddCloudCourseContent
    {
        public CommandOfAddCloudCourseInfo()
        {
            // The base constructor has already set Uid 60; this overwrites it with 61 and sets the
            // other two values again.
            this.Uid = 61;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/AddCloudCourseInfo";
        }

        public override object PostParam()
        {
            // DeliveryParam must be a CloudCourseInfoParams here, not the parent's
            // CloudCourseContentParams, or the cast throws InvalidCastException.
            CloudCourseInfoParams cp = (CloudCourseInfoParams)this.DeliveryParam;
            // Name, Guid and Tag are converted; SubjectId, TeacherId, SchoolStageId and GradeId
            // are copied.
            CloudCourseInfoParams cp2 = new CloudCourseInfoParams
            {
                Name = DradarelStringConverter.GetUrlUtf8String(cp.Name),
                SubjectId = cp.SubjectId,
                Guid = DradarelStringConverter.GetUrlUtf8String(cp.Guid),
                TeacherId = cp.TeacherId,
                SchoolStageId = cp.SchoolStageId,
                GradeId = cp.GradeId,
                Tag = DradarelStringConverter.GetUrlUtf8String(cp.Tag)
            };
            return cp2;
        }
    }

    /// <summary>
    /// 新增课件附件信息
    /// </summary>
    public class CommandOfAddCloudCourseExtendInfo : CommandOfAddCloudCourseContent
    {
        public CommandOfAddCloudCourseExtendInfo()
        {
            // Overwrites the inherited Uid 60 with 62; the reply type stays the parent's.
            this.Uid = 62;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/AddCloudCourseExtendInfo";
        }

        public override object PostParam()
        {
            CloudCourseExtendInfoParams cp = (CloudCourseExtendInfoParams)this.DeliveryParam;
            // Guid, ExtendFileName and ExtendGuid are converted and ExtendNum is copied;
            // DeliveryParam must be a CloudCourseExtendInfoParams.
            CloudCourseExtendInfoParams cp2 = new CloudCourseExtendInfoParams
            {
                Guid = DradarelStringConverter.GetUrlUtf8String(cp.Guid),
                ExtendFileName = DradarelStringConverter.GetUrlUtf8String(cp.ExtendFileName),
                ExtendGuid = DradarelStringConverter.GetUrlUtf8String(cp.ExtendGuid),
                ExtendNum = cp.ExtendNum,
            };
            return cp2;
        }
    }

}
