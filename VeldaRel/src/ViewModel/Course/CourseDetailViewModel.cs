using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Const;
using VeldaRel.ViewModel.Account;
using VeldaRel.Views;

namespace VeldaRel.ViewModel.Course
{
    /// <summary>
    /// 课件详情：本地课件取自课件文件，云课件取自服务器详情；Items 为已发布的班级
    /// </summary>
    public class CourseDetailViewModel : CourseTagInfosViewModel
    {
        /// <summary>
        /// Classes the course has been published to; AddPublishClassList replaces this list as a
        /// whole.
        /// </summary>
        private readonly ObservableCollection<PublishClassInfos> _items = new ObservableCollection<PublishClassInfos>();
        private string _name;
        private string _createTime;
        private string _categoryName;
        private int _relatedInfoCount;
        private int _questionCount;
        private int _publishCount;

        public ObservableCollection<PublishClassInfos> Items
        {
            get { return _items; }
        }

        public CourseSourceType SourceType { get; set; }

        public DradarelClientType ClientType { get; set; }

        public int Id { get; set; }

        public string Guid { get; set; }

        public DradarelCourse DradarelCourse { get; set; }

        public DradarelCourseContentType CourseContentType { get; set; }

        public bool IsCloudCourse { get; set; }

        /// <summary>
        /// 时长（秒）
        /// </summary>
        public int Duration { get; set; }

        public int StageId { get; set; }

        public string StageName { get; set; }

        public int GradeId { get; set; }

        public string GradeName { get; set; }

        public int SubjectId { get; set; }

        public string SubjectName { get; set; }

        /// <summary>
        /// 云课件的标签串
        /// </summary>
        public string Tag { get; set; }

        public string ExtGuid { get; set; }

        public long ExtVersion { get; set; }

        public string ExtFile { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(() => Name); }
        }

        public string CreateTime
        {
            get { return _createTime; }
            set { _createTime = value; OnPropertyChanged(() => CreateTime); }
        }

        public string CategoryName
        {
            get { return _categoryName; }
            set { _categoryName = value; OnPropertyChanged(() => CategoryName); }
        }

        public int RelatedInfoCount
        {
            get { return _relatedInfoCount; }
            set { _relatedInfoCount = value; OnPropertyChanged(() => RelatedInfoCount); }
        }

        public int QuestionCount
        {
            get { return _questionCount; }
            set { _questionCount = value; OnPropertyChanged(() => QuestionCount); }
        }

        public int PublishCount
        {
            get { return _publishCount; }
            set { _publishCount = value; OnPropertyChanged(() => PublishCount); }
        }

        /// <summary>
        /// 由本地课件文件填写详情
        /// </summary>
        public void SetCourseInfo(DradarelCourse course)
        {
            // IsCloudCourse, ExtGuid, ExtVersion, ExtFile and Tag are not set here. Call Reset
            // first so values from a previous cloud course do not remain.
            var info = course.CourseInfo();
            DradarelCourse = course;
            Id = (int)info.id;
            Name = info.name;
            // 课件文件里的时长为毫秒
            Duration = info.duration / 1000;
            Guid = info.guid;
            CourseContentType = info.content_type;
            SetCategory(info.study_stage, info.study_stage_name, info.grade, info.grade_name, info.subject_type, info.subject_name);
            var extInfo = course.ExtInfo();
            // Files without extension info count as zero related items.
            RelatedInfoCount = extInfo != null ? extInfo.Count() : 0;
            QuestionCount = course.QuestionCount();
            // Local files show the last-modified time; cloud details show the upload time.
            CreateTime = "最近修改时间：" + info.last_modify_time;
            // An empty tag is shown as the NullTagStr placeholder tag.
            SetTag(string.IsNullOrWhiteSpace(info.tag) ? SiteConst.NullTagStr : info.tag, false);
        }

        /// <summary>
        /// 由服务器返回的云课件详情填写
        /// </summary>
        public void SetCourseDetailModel(CourseDetailModel model)
        {
            // Id is not set here and keeps its current value.
            Name = model.Name;
            // Names are looked up by id rather than taken from the model.
            SetCategory(model.SchoolStageId, PublicBusiness.GetStageName(model.SchoolStageId),
                model.GradeId, PublicBusiness.GetGradeName(model.GradeId),
                model.SubjectId, PublicBusiness.GetSubjectName(model.SubjectId));
            QuestionCount = model.QuestionCount;
            CreateTime = "上传时间：" + model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            // No millisecond conversion here, unlike SetCourseInfo.
            Duration = model.Duration;
            Guid = model.Guid;
            CourseContentType = model.Type;
            ExtGuid = model.ExtendGuid;
            ExtVersion = model.ExtendVersion;
            ExtFile = model.FileName;
            RelatedInfoCount = model.ExtendNum;
            IsCloudCourse = true;
            Tag = model.Tag;
            // Unlike the local path, an empty tag is passed on without the NullTagStr placeholder.
            SetTag(model.Tag, false);
        }

        /// <summary>
        /// 以服务器返回的班级替换已发布班级列表
        /// </summary>
        public void AddPublishClassList(IList<ClassListModel> list)
        {
            // Replaces, not appends, and PublishCount is left unchanged. A null list throws at the
            // foreach after the clear.
            _items.Clear();
            foreach (var item in list)
            {
                // Date keeps only the day part; CreateTime keeps the full value.
                _items.Add(new PublishClassInfos
                {
                    Id = item.Id,
                    Name = item.Name,
                    GradeName = item.GradeName,
                    SchoolStageName = item.SchoolStageName,
                    SchoolName = item.SchoolName,
                    CreateTime = item.CreateTime,
                    Date = item.CreateTime.ToString("yyyy-MM-dd")
                });
            }
        }

        public void ResetPublishClassList()
        {
            _items.Clear();
            // Also zeroes PublishCount.
            PublishCount = 0;
        }

        /// <summary>
        /// SourceType and ClientType are not cleared and keep the caller's setting.
        /// </summary>
        public virtual void Reset()
        {
            Id = 0;
            Guid = null;
            DradarelCourse = null;
            CourseContentType = default(DradarelCourseContentType);
            IsCloudCourse = false;
            Duration = 0;
            // Leaves CategoryName empty, since null parts concatenate as nothing.
            SetCategory(0, null, 0, null, 0, null);
            Tag = null;
            ExtGuid = null;
            ExtVersion = 0;
            ExtFile = null;
            Name = null;
            CreateTime = null;
            RelatedInfoCount = 0;
            QuestionCount = 0;
            TagItems.Clear();
            ResetPublishClassList();
        }

        /// <summary>
        /// 学段、年级、学科；CategoryName 为三者名称直接相连
        /// </summary>
        protected void SetCategory(int stageId, string stageName, int gradeId, string gradeName, int subjectId, string subjectName)
        {
            StageId = stageId;
            StageName = stageName;
            GradeId = gradeId;
            GradeName = gradeName;
            SubjectId = subjectId;
            SubjectName = subjectName;
            // No separator, and null parts drop out: "A", null, "B" gives "AB".
            CategoryName = stageName + gradeName + subjectName;
        }
    }
}
