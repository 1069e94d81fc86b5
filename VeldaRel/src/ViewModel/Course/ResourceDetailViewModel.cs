using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.ViewModel.Course
{
    /// <summary>
    /// 校本资源详情：课件（含评价状态与已发布班级）或教案、学案
    /// </summary>
    public class ResourceDetailViewModel : CourseDetailViewModel
    {
        public ResourceType ResourceType { get; set; }

        public bool IsComment { get; set; }

        public CommentMode Mode { get; set; }

        public decimal RatingScore { get; set; }

        public void Add(IList<ClassListModel> list)
        {
            // Replaces the published class list; PublishCount is not changed.
            AddPublishClassList(list);
        }

        public void SetSchoolCourseDetailModel(SchoolCourseDetailModel model)
        {
            // IsCloudCourse stays as it was; call Reset first.
            Name = model.Name;
            Id = model.Id;
            // 学科名按 SubjectId 查得
            SetCategory(model.SchoolStageId, model.SchoolStageName, model.GradeId, model.GradeName,
                model.SubjectId, PublicBusiness.GetSubjectName(model.SubjectId));
            QuestionCount = model.QuestionCount;
            // No prefix, unlike the cloud and local details.
            CreateTime = model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            Duration = model.Duration;
            Guid = model.Guid;
            CourseContentType = model.Type;
            ExtGuid = model.ExtendGuid;
            ExtVersion = model.ExtendVersion;
            ExtFile = model.FileName;
            RelatedInfoCount = model.ExtendNum;
            Tag = model.Tag;
            SetTag(model.Tag, false);
        }

        public void SetPlanDesignDetailModel(PlanDesignDetailModel model)
        {
            // Only name, id, category and time are set. Other fields keep their old values, so
            // call Reset first.
            Name = model.Name;
            Id = model.Id;
            SetCategory(model.SchoolStageId, model.SchoolStageName, model.GradeId, model.GradeName,
                model.SubjectId, model.SubjectName);
            CreateTime = model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public void SetCourseCommentInfoModel(CourseCommentStatusModel model)
        {
            IsComment = model.IsCommented;
            // IsOpen is cast straight to CommentMode, so its numbers must match the enum.
            Mode = (CommentMode)model.IsOpen;
            RatingScore = (decimal)model.Average;
        }

        public override void Reset()
        {
            // Base first, then the resource fields.
            base.Reset();
            ResourceType = default(ResourceType);
            IsComment = false;
            Mode = CommentMode.None;
            RatingScore = 0;
        }
    }
}
