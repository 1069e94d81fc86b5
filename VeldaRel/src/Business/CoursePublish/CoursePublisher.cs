using System;
using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Params;
using System.Linq;

namespace VeldaRel.Business.CoursePublish
{
    public class CoursePublisher
    {
        /// <summary>
        /// _cancel is read only in Change, so CancelUpload takes effect when the running state
        /// hands over to the next one, not while a command is in flight.
        /// </summary>
        private bool _cancel = false;
        private ICoursePublisherState State { get; set; }
        /// <summary>
        /// Queue of questions still to upload, rebuilt by SetCourseInfoModel; the question states
        /// read and remove entry 0 on each pass.
        /// </summary>
        private IList<UploadQuestionInfo> NeedUploadQuestionInfoList { get; set; }
        private CloudCourseInfoModel CourseInfoModel { get; set; }
        public UploadCourseModel UploadCourseModel { get; private set; }
        private UploadCourseExtInfoModel CourseExtInfoModel { get; set; }
        private UploadCourseModel UploadQuestionModel { get; set; }
        private DradarelCourse DradarelCourse { get; set; }
        public bool HasNullQuestion { get; private set; }
        public IList<ClassPublishTime> ClassList { get; private set; }
        /// <summary>
        /// Starts as the UploadCourse argument and is then replaced from the cloud check answer and
        /// from the content upload response. CheckCourseInfoState treats a value above zero as an
        /// existing cloud course.
        /// </summary>
        public int CourseId { get; private set; }
        private CourseSourceType SourceType { get; set; }
        /// <summary>
        /// 上传资源
        /// </summary>
        /// <param name="dradarelCourse"></param>
        /// <param name="courseId"></param>
                                    public void UploadCourse(CourseSourceType type, DradarelCourse dradarelCourse, int courseId = 0, IList<ClassPublishTime> classList = null)
        {
            // Resetting _cancel here lets the same publisher be reused after a cancelled run.
            CourseId = courseId;
            DradarelCourse = dradarelCourse;
            ClassList = classList;
            SourceType = type;
            _cancel = false;
            // Local courses start with the cloud check. Any other source type goes straight to
            // PublishClassState and skips the upload steps.
            ICoursePublisherState state = (type == CourseSourceType.Local ? (ICoursePublisherState)new CheckCourseInfoState() : new PublishClassState());
            this.Change(state);
        }
        public void Change(ICoursePublisherState state)
        {
            // When cancelled, the reported status is that of the state that would have run next,
            // and that state's Do is never called.
            if (_cancel)
            {
                this.OnUploadCompleted(UploadResultType.Cancel, "上传被取消", state.Status, ClassList!=null);
                return;
            }
            this.OnUploadProgress(state.Progress);
            this.OnUploadStep(state.Step);
            // State is set before Do so that Notify, called from Do or its callback, reports this
            // state's status.
            this.State = state;
            this.State.Do(this);
        }
        /// <summary>
        /// 是否发布
        /// </summary>
        /// <returns></returns>
        public bool IsPublish()
        {
            // Unlike the flag passed with UploadCompleted, which only checks ClassList != null,
            // this also needs at least one class.
            return ClassList != null && ClassList.Count!=0;
        }
        public void CancelUpload()
        {
            _cancel = true;
        }
        public void Notify(UploadResultType result, string errorMessage)
        {
            this.OnUploadCompleted(result, errorMessage, State.Status, ClassList != null);
        }
        public event UploadProgressEventHandle UploadProgress;
        protected virtual void OnUploadProgress(double progress)
        {
            UploadProgressEventHandle handle = this.UploadProgress;
            if (handle != null)
                handle(progress);
        }
        public event UploadStepEventHandle UploadStep;
        protected virtual void OnUploadStep(string step)
        {
            UploadStepEventHandle handle = this.UploadStep;
            if (handle != null)
                handle(step);
        }

        public event UploadCompletedEventHandle UploadCompleted;
        protected virtual void OnUploadCompleted(UploadResultType result, string errormessage,UploadPartType type,bool isPublish)
        {
            UploadCompletedEventHandle handle = this.UploadCompleted;
            if (handle != null)
                handle(result, errormessage, type, isPublish);
        }
        public void NotifyMoveCourse(string guid)
        {
            this.OnMoveCourseFromAssociateCourseManagerNotify(guid);
        }
        public event MoveCourseFromAssociateCourseManagerNotifyEventHandle MoveCourseFromAssociateCourseManagerNotify;
        protected virtual void OnMoveCourseFromAssociateCourseManagerNotify(string guid)
        {
            MoveCourseFromAssociateCourseManagerNotifyEventHandle handle = this.MoveCourseFromAssociateCourseManagerNotify;
            if (handle != null)
                handle(guid);
        }

        /// <summary>
        /// Collects the guids of the course's questions in order. Questions with an Id above zero
        /// are always included. Those with Id zero or below are included only when Find still
        /// locates them; otherwise they set HasNullQuestion and are skipped. For example, ids 5, 0,
        /// 0 where the last guid is no longer found give two guids and HasNullQuestion true. The
        /// flag is reset at the start, so it reflects only the latest call.
        /// </summary>
        public IList<string> GetQuestionGuidList()
        {
            this.HasNullQuestion = false;
            DradarelQuestions questions = this.DradarelCourse.GetCourseQuestions();
            int count = questions.Count();
            List<string> _questionGuidList = new List<string> ();
            for (int i = 0; i < count; i++)
            {
                DradarelQuestionBaseInfo baseInfo = questions.QuestionBaseInfo(i);
                if (baseInfo.Id <= 0)
                {
                    DradarelQuestion question = questions.Find(baseInfo.Guid);
                    if(question == null)
                    {
                        HasNullQuestion = true;
                        continue;
                    }
                    else
                    {
                        _questionGuidList.Add(baseInfo.Guid);
                    }
                }
                else
                    _questionGuidList.Add(baseInfo.Guid);
            }
            return _questionGuidList;
        }

        /// <summary>
        /// Acts only for resource-sourced uploads with a course set. It asks the local course
        /// manager to move the course by guid, and raises
        /// MoveCourseFromAssociateCourseManagerNotify only when that call returns a course.
        /// </summary>
        public void MoveCourseFromAssociateCourseManager()
        {
            if (this.SourceType != CourseSourceType.Resource)
                return;
            if (this.DradarelCourse == null)
                return;
            var guid = this.DradarelCourse.CourseGuid();
            var dradarelCourse = App.LocalDradarelCourseManager().MoveCourseFromAssociateCourseManager(guid);
            if (dradarelCourse != null)
            {
                this.NotifyMoveCourse(guid);
            }
        }
        public void SetCourseInfoModel(CloudCourseInfoModel model)
        {
            // The model must be stored before SetNeedUploadQuestionList, which reads
            // CourseInfoModel.CourseId for each queued entry.
            this.CourseInfoModel = model;
            this.CourseId = model.CourseId;
            this.SetNeedUploadQuestionList(model.QuestionGuidList);
        }
        public void SetUploadCourseModel(UploadCourseModel model)
        {
            this.UploadCourseModel = model;
        }
        public void SetCloudCourseIdAndVersionModel(CloudCourseIdAndVersionModel model)
        {
            this.CourseId = model.CourseId;
        }
        public void SetUploadCourseExtInfoModel(UploadCourseExtInfoModel model)
        {
            this.CourseExtInfoModel = model;
        }
        public void SetUploadQuestionModel(UploadCourseModel model)
        {
            this.UploadQuestionModel = model;
        }

        /// <summary>
        /// Builds the upload queue by matching each cloud entry against local questions with the
        /// same guid, skipping any that Find no longer locates. A question new on both sides (local
        /// Id zero or below, cloud QuestionId 0) is queued with AllInfo true. An existing one is
        /// queued with AllInfo false only when the cloud InfoVersion differs from its local
        /// MetadataVersion, for example cloud 3 and local 4; equal versions are not queued. A null
        /// or empty cloud list gives an empty queue, and a guid that appears twice locally is
        /// queued twice.
        /// </summary>
        private void SetNeedUploadQuestionList(IList<QuestionVersionInfoModel> questionGuidList)
        {
            List<UploadQuestionInfo> list = new List<UploadQuestionInfo>();
            if(questionGuidList == null || questionGuidList.Count == 0)
            {
            }
            else
            {
                DradarelQuestions questions = DradarelCourse.GetCourseQuestions();
                int count = questions.Count();
                foreach (QuestionVersionInfoModel model in questionGuidList)
                {
                    for (int i = 0; i < count; i++)
                    {
                        DradarelQuestionBaseInfo baseInfo = questions.QuestionBaseInfo(i);
                        if (baseInfo.Guid != model.Guid)
                            continue;
                        DradarelQuestion question = questions.Find(baseInfo.Guid);
                        if (question == null) // 本地删除 注意：不能编辑
                            continue;
                        if (baseInfo.Id <= 0 && model.QuestionId == 0)  // 是新试题只上传信息
                        {
                            UploadQuestionInfo info = new UploadQuestionInfo() { DradarelQuestion = question, CourseId = CourseInfoModel.CourseId, AllInfo = true };
                            list.Add(info);
                        }
                        else if (((baseInfo.Id <= 0 && model.QuestionId > 0) || baseInfo.Id > 0) && model.InfoVersion != question.MetadataVersion()) // 本地不是新试题或者保存过。比较版本号，只更新有编辑的试题的信息
                        {
                            UploadQuestionInfo info = new UploadQuestionInfo() { DradarelQuestion = question, CourseId = CourseInfoModel.CourseId, AllInfo = false };
                            list.Add(info);
                        }
                    }
                }
            }
            //当试题没有学科信息只有语文和英语时，在该试题上加上所在课件的学科信息；解决试题搜索精确的问题
            SetCategory(list);
            this.NeedUploadQuestionInfoList = list;
        }
        /// <summary>
        /// Gives every queued question whose subject is 0 the stage, grade and subject of the
        /// course, with their names, so the uploaded question carries a category. Questions that
        /// already have a subject are left alone.
        /// </summary>
        private void SetCategory(IList<UploadQuestionInfo> list)
        {
            DradarelCourseInfo courseInfo = this.DradarelCourse.CourseInfo();
            foreach (UploadQuestionInfo info in list)
            {
                DradarelQuestion question = info.DradarelQuestion;
                if (question.Category().Subject == 0)
                {
                    DradarelCourseCategory category = new DradarelCourseCategory() { StudyStage = courseInfo.study_stage, Grade = courseInfo.grade, Subject = courseInfo.subject_type };
                    question.SetCategory(category);
                    DradarelCourseCategoryName categoryName = new DradarelCourseCategoryName() { study_stage_name = courseInfo.study_stage_name, grade_name = courseInfo.grade_name, subject_name = courseInfo.subject_name };
                    question.SetCategoryName(categoryName);
                }
            }
        }
        public bool HasNeedUploadQuestions()
        {
            if (this.NeedUploadQuestionInfoList != null && this.NeedUploadQuestionInfoList.Count > 0)
                return true;
            return false;
        }
        /// <summary>
        /// Entry 0 is the head of the queue. Both this and RemoveUploadedQuestion fail when the
        /// queue is empty or not yet built, so callers check HasNeedUploadQuestions first.
        /// </summary>
        public UploadQuestionInfo FirstQuestionInfo()
        {
            return this.NeedUploadQuestionInfoList[0];
        }
        public void RemoveUploadedQuestion()
        {
            this.NeedUploadQuestionInfoList.RemoveAt(0);
        }
        /// <summary>
        /// Recomputes the list through GetQuestionGuidList, which also resets and updates
        /// HasNullQuestion.
        /// </summary>
        public IList<string> GetAddCloudCourseQuestionGuidList()
        {
            return this.GetQuestionGuidList();
        }
        /// <summary>
        /// Reports a change when the content, info or extension version differs between the cloud
        /// and the local course, when the upload queue is non-empty, or when the cloud lists
        /// questions to delete. With no cloud answer stored, it reports no change.
        /// </summary>
        public bool CourseHasChanged()
        {
            if (this.CourseInfoModel == null)
                return false;
            DradarelCourseVersion version = this.DradarelCourse.CourseVersion();
            // 是否有试题改变
            bool quesChanged = this.QuestionHasChanged(this.CourseInfoModel.QuestionGuidList);
            if ((this.CourseInfoModel.ContentVersion == version.content_version) && (this.CourseInfoModel.InfoVersion == version.info_version) &&
                (this.CourseInfoModel.ExtendVersion==version.ext_info_version) && (!quesChanged)
                    && (this.CourseInfoModel.DeleQuestionIdList==null || this.CourseInfoModel.DeleQuestionIdList.Count==0))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 版本号可能是一样的，但是云端的试题序号是不同的。
        /// 本地只要增加和删除试题操作，试题不可能相同
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private bool QuestionHasChanged(IList<QuestionVersionInfoModel> list)
        {
            // True when SetNeedUploadQuestionList queued any question, meaning some question is
            // new or has a different info version in the cloud.
            return (this.NeedUploadQuestionInfoList.Any());
        }
        public DradarelCourseInfo CourseInfo()
        {
            DradarelCourseInfo info = this.DradarelCourse.CourseInfo();
            return info;
        }
        public DradarelCourseVersion CourseVersion()
        {
            DradarelCourseVersion info = this.DradarelCourse.CourseVersion();
            return info;
        }
        public DradarelCourseExtInfo ExtInfo()
        {
            DradarelCourseExtInfo info = this.DradarelCourse.ExtInfo();
            return info;
        }
        public string ContentZipFile()
        {
            string info = this.DradarelCourse.ContentZipFile();
            return info;
        }
        public string ExtInfoZipFile()
        {
            string info = this.DradarelCourse.ExtInfoZipFile();
            return info;
        }
        public void SaveDradarelCourseVersion(int version)
        {
            if (this.DradarelCourse == null)
                return;
            this.DradarelCourse.SetContentVersion(version);
        }
        /// <summary>
        /// Returns 0 without saving when no local course is set. Otherwise it stores the id on the
        /// course and returns the result of SaveCourseInfo, which AddCourseContentState treats as
        /// failure when non-zero.
        /// </summary>
        public int SaveDradarelCourseId(int courseId)
        {
            if (this.DradarelCourse == null)
                return 0;
            this.DradarelCourse.SetCourseId((uint)courseId);
            int info = this.DradarelCourse.SaveCourseInfo();
            return info;
        }
        public void SaveDradarelCourseInfoVersion(int version)
        {
            if (this.DradarelCourse == null)
                return;
            this.DradarelCourse.SetInfoVersion(version);
        }
        public void SaveDradarelCourseExtendInfoVersion(int version)
        {
            if (this.DradarelCourse == null)
                return;
            this.DradarelCourse.SetExtInfoVersion(version);
        }
        /// <summary>
        /// These three comparisons read CourseInfoModel, so they need SetCourseInfoModel to have
        /// been called. Each compares one cloud version with the matching local one.
        /// </summary>
        public bool IsSameCourseInfoVersion()
        {
            DradarelCourseVersion version = this.CourseVersion();
            return this.CourseInfoModel.InfoVersion == version.info_version;
        }
        public bool IsSameCourseContentVersion()
        {
            DradarelCourseVersion version = this.CourseVersion();
            return this.CourseInfoModel.ContentVersion == version.content_version;
        }
        public bool IsSameCourseExtendVersion()
        {
            DradarelCourseVersion version = this.CourseVersion();
            return this.CourseInfoModel.ExtendVersion == version.ext_info_version;
        }
        /// <summary>
        /// True only when the cloud answer lists at least one question id to delete;
        /// CheckCourseInfoState then starts DelQuestionState with DelQuestions.
        /// </summary>
        public bool IsHasDelQuestions()
        {
            return this.CourseInfoModel.DeleQuestionIdList != null && this.CourseInfoModel.DeleQuestionIdList.Count > 0;
        }
        public IList<int> DelQuestions()
        {
            return this.CourseInfoModel.DeleQuestionIdList ;
        }
        /// <summary>
        /// 是否是发布资源
        /// </summary>
        /// <returns></returns>
        public bool IsResourcePublish()
        {
            return this.SourceType == CourseSourceType.Resource;
        }
        /// <summary>
        /// ExtSourceFileUrl and QuestionSourceFileUrl read models set by
        /// SetUploadCourseExtInfoModel and SetUploadQuestionModel. Those calls have to happen
        /// before the states that use these values run.
        /// </summary>
        public string ExtSourceFileUrl()
        {
            return this.CourseExtInfoModel.SourceFileUrl;
        }
        public string QuestionSourceFileUrl()
        {
            return this.UploadQuestionModel.SourceFileUrl;
        }
    }
}
