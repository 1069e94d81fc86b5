/*
 * Uploads a local course and its questions to the cloud step by step, then optionally publishes it
 * to classes. Each step is an UploadPartType that Upload looks up in _actions; a handler either
 * posts a business command, whose NotifyResult callback chooses the next step, or calls Upload
 * again at once to skip work the cloud already has. The local path starts at GetCourseInfo and
 * compares cloud versions with local ones; the other source types start at PublishClass. State
 * passes between steps through instance fields, so the steps must run in the order the callbacks
 * chain them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.CoursePublish;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.Upload
{
    /// <summary>
    /// One instance holds the state of one upload at a time; UploadCourse resets only the cancel
    /// flag, course, source, class list and id, so models from an earlier run stay until a later
    /// step overwrites them.
    /// </summary>
    public class CourseUploader
    {
        #region Properties
        /// <summary>
        /// Local course being uploaded; read by nearly every handler and written back with the
        /// cloud id and versions as steps succeed.
        /// </summary>
        DradarelCourse _dradarelCourse;
        CourseSourceType _sourceType;
        /// <summary>
        /// Set by CancelUpload and checked only at the start of each command callback, so a cancel
        /// takes effect when the running command returns.
        /// </summary>
        bool _cancel;
        /// <summary>
        /// Classes to publish to; whether it is null decides the isPublish flag passed with
        /// UploadCompleted, and an empty list still counts as publishing there.
        /// </summary>
        IList<ClassPublishTime> _classList = null;
        /// <summary>
        /// Cloud course id used when publishing; comes from the caller for non-local sources and is
        /// replaced by the cloud's id during a local upload.
        /// </summary>
        int _courseId = 0;

        private readonly Dictionary<UploadPartType, Action> _actions;

        /// <summary>
        /// Cloud's answer to the first check: course id, content, info and extend versions,
        /// question versions and ids to delete. Later steps compare against it.
        /// </summary>
        CloudCourseInfoModel _courseInfoModel;
        /// <summary>
        /// Queue of questions still to upload; the head is processed and removed after each
        /// successful question command, until the queue is empty.
        /// </summary>
        IList<UploadQuestionInfo> _needUploadQuestionInfoList;
        /// <summary>
        /// Set by GetQuestionGuidList when a question with no cloud id has no local object.
        /// </summary>
        bool _hasNullQuestion;
        /// <summary>
        /// Result of the content zip upload; HandleAddCourseContent reads its URLs, so
        /// UploadCourseContent must finish first.
        /// </summary>
        UploadCourseModel _uploadCourseModel;
        /// <summary>
        /// Result of the extend info zip upload, read by HandleAddExtendInfo for the source file
        /// URL.
        /// </summary>
        UploadCourseExtInfoModel _courseExtInfoModel;
        /// <summary>
        /// Result of uploading the current head question's zip, read by HandleAddQuestion.
        /// </summary>
        UploadCourseModel _uploadQuestionModel;

        /// <summary>
        /// Fraction from 0 to 1 reported through UploadProgress when each step starts; AddQuestion
        /// and AddQuestionInfo share 0.7 since a question goes through one or the other.
        /// </summary>
        static readonly Dictionary<UploadPartType, double> ProgressDict = new Dictionary<UploadPartType, double>
             {
                 {UploadPartType.GetCourseInfo, 0d},
                 {UploadPartType.DelQuestion, 0.1},
                 {UploadPartType.UploadCourseContent, 0.2},
                 {UploadPartType.AddCourseContent, 0.3},
                 {UploadPartType.AddCourseInfo, 0.4},
                 {UploadPartType.UploadExtendInfo, 0.45},
                 {UploadPartType.AddExtendInfo, 0.5},
                 {UploadPartType.UploadQuestion, 0.6},
                 {UploadPartType.AddQuestion, 0.7},
                 {UploadPartType.AddQuestionInfo, 0.7},
                 {UploadPartType.AddCloudCourseQuestion, 0.8},
                 {UploadPartType.PublishClass, 0.9},
                 {UploadPartType.Compeleted, 1d},
             };

        /// <summary>
        /// Text reported through UploadStep when each step starts.
        /// </summary>
        static readonly Dictionary<UploadPartType, string> DescDict = new Dictionary<UploadPartType, string>
             {
                 {UploadPartType.GetCourseInfo, "检查课件信息"},
                 {UploadPartType.DelQuestion, "删除试题"},
                 {UploadPartType.UploadCourseContent, "上传课件内容"},
                 {UploadPartType.AddCourseContent, "添加课件内容"},
                 {UploadPartType.AddCourseInfo, "添加课件信息"},
                 {UploadPartType.UploadExtendInfo, "上传课件扩展信息"},
                 {UploadPartType.AddExtendInfo, "添加课件扩展信息"},
                 {UploadPartType.UploadQuestion, "上传课件试题"},
                 {UploadPartType.AddQuestion, "添加课件试题"},
                 {UploadPartType.AddQuestionInfo, "添加试题信息"},
                 {UploadPartType.AddCloudCourseQuestion, "建立课件试题关系"},
                 {UploadPartType.PublishClass, "发布课件到班级"},
                 {UploadPartType.Compeleted, "完成上传"},
             };
        #endregion

        #region Methods

        public CourseUploader()
        {
            // Maps each step to the handler Upload runs for it; a step missing here makes the
            // lookup throw, which Upload reports as a failure.
            _actions = new Dictionary<UploadPartType, Action>
             {
                 {UploadPartType.GetCourseInfo, HandleGetCourseInfo},
                 {UploadPartType.DelQuestion, HandleDelQuestion},
                 {UploadPartType.UploadCourseContent, HandleUploadCourseContent},
                 {UploadPartType.AddCourseContent, HandleAddCourseContent},
                 {UploadPartType.AddCourseInfo, HandleAddCourseInfo},
                 {UploadPartType.UploadExtendInfo, HandleUploadExtendInfo},
                 {UploadPartType.AddExtendInfo, HandleAddExtendInfo},
                 {UploadPartType.UploadQuestion, HandleUploadQuestion},
                 {UploadPartType.AddQuestion, HandleAddQuestion},
                 {UploadPartType.AddQuestionInfo, HandleAddQuestionInfo},
                 {UploadPartType.AddCloudCourseQuestion, HandleAddCloudCourseQuestion},
                 {UploadPartType.PublishClass, HandlePublishClass},
                 {UploadPartType.Compeleted, HandleCompeleted},
             };
        }

        /// <summary>
        /// Starts an upload and returns once the first step has run or posted its command; results
        /// arrive later through UploadCompleted.
        /// </summary>
        public void UploadCourse(CourseSourceType type, DradarelCourse dradarelCourse,int courseId = 0, IList<ClassPublishTime> classList = null)
        {
            _cancel = false;
            _dradarelCourse = dradarelCourse;
            _sourceType = type;
            _classList = classList;
            _courseId = courseId;
            // Only local courses go through the version check and upload chain; other sources
            // already have a cloud course id and only get published.
            if (_sourceType == CourseSourceType.Local)
            {
                Upload(UploadPartType.GetCourseInfo);
            }
            else
            {
                Upload(UploadPartType.PublishClass);
            }
        }

        /// <summary>
        /// Does not stop a running command; the next callback sees the flag and reports Cancel
        /// instead of going on.
        /// </summary>
        public void CancelUpload()
        {
            _cancel = true;
        }
        #endregion
        #region Events
        public event UploadProgressEventHandle UploadProgress;

        /// <summary>
        /// Raises UploadProgress with a fraction from ProgressDict; nothing is raised when no
        /// handler is attached.
        /// </summary>
        protected virtual void OnUploadProgress(double progress)
        {
            var eventHandler = UploadProgress;
            if (eventHandler != null)
                eventHandler(progress);
        }

        /// <summary>
        /// Looks up the fraction for a step, e.g. UploadQuestion reports 0.6.
        /// </summary>
        private void OnUploadProgress(UploadPartType type)
        {
            var progress = ProgressDict[type];
            OnUploadProgress(progress);
        }

        public event UploadStepEventHandle UploadStep;

        /// <summary>
        /// Raises UploadStep with the step text from DescDict.
        /// </summary>
        protected virtual void OnUploadStep(string step)
        {
            var eventHandler = UploadStep;
            if (eventHandler != null)
                eventHandler(step);
        }

        private void OnUploadStep(UploadPartType type)
        {
            var step = DescDict[type];
            OnUploadStep(step);
        }

        public event UploadCompletedEventHandle UploadCompleted;

        /// <summary>
        /// Raised once per run with Succeed, Failed or Cancel; type names the step that ended the
        /// run and isPublish tells whether a class list was given.
        /// </summary>
        protected virtual void OnUploadCompleted(UploadResultType result, string errormessage, UploadPartType type, bool isPublish)
        {
            var eventHandler = UploadCompleted;
            if (eventHandler != null)
                eventHandler(result, errormessage, type, isPublish);
        }

        /// <summary>
        /// Collects the guids of the local course's questions to send with the cloud check. A
        /// question with a cloud id is always kept; one without an id is kept only if its local
        /// object still exists, and a missing one sets _hasNullQuestion instead.
        /// </summary>
        IList<string> GetQuestionGuidList(ref DradarelCourse course)
        {
            _hasNullQuestion = false;
            DradarelQuestions dradarelQuestions = course.GetCourseQuestions();
            int CourseQuestionCount = dradarelQuestions.Count();
            List<string> list = new List<string>();
            for (int i = 0; i < CourseQuestionCount; ++i)
            {
                var lw = dradarelQuestions.QuestionBaseInfo(i);
                //再判断id,新试题没有id
                if (lw.Id <= 0)//先判断是否存在本地试题对象
                {
                    // A question with no cloud id can only be uploaded from its local object, so a
                    // missing object drops it from the list.
                    var dradarel = dradarelQuestions.Find(lw.Guid);
                    if (dradarel == null)
                    {
                        _hasNullQuestion = true;
                    }
                    else
                    {
                        list.Add(lw.Guid);
                    }
                }
                else
                {
                    list.Add(lw.Guid);
                }
            }

            return list;
        }

        /// <summary>
        /// Same selection as GetQuestionGuidList, without the flag, used to link questions to the
        /// cloud course after they are uploaded. Returns null with no course or no questions, which
        /// HandleAddCloudCourseQuestion treats as nothing to link.
        /// </summary>
        IList<string> GetAddCloudCourseQuestionGuidList()
        {
            if (_dradarelCourse == null) return null;
            DradarelQuestions dradarelQuestions = _dradarelCourse.GetCourseQuestions();
            int CourseQuestionCount = dradarelQuestions.Count();
            if (CourseQuestionCount <= 0) return null;
            List<string> list = new List<string>();
            for (int i = 0; i < CourseQuestionCount; ++i)
            {
                var info = dradarelQuestions.QuestionBaseInfo(i);
                //再判断id,新试题没有id
                if (info.Id <= 0)//先判断是否存在本地试题对象
                {
                    var dradarel = dradarelQuestions.Find(info.Guid);
                    if (dradarel != null)
                    {
                        list.Add(info.Guid);
                    }
                }
                else
                {
                    list.Add(info.Guid);
                }
            }
            return list;
        }

        /// <summary>
        /// Writes the cloud id into the local course and saves it; the caller treats any non-zero
        /// result as a save failure, and a null course returns 0.
        /// </summary>
        int SaveDradarelCourseId(int courseId)
        {
            if (_dradarelCourse == null) return 0;
            _dradarelCourse.SetCourseId((uint)courseId);
            var res = _dradarelCourse.SaveCourseInfo();
            return res;
        }

        /// <summary>
        /// Stores the cloud's content version locally so the next upload can skip the content when
        /// versions match.
        /// </summary>
        void SaveDradarelCourseVersion(int version)
        {
            if (_dradarelCourse != null)
                _dradarelCourse.SetContentVersion(version);
        }

        void SaveDradarelCourseInfoVersion(int version)
        {
            if (_dradarelCourse != null)
                _dradarelCourse.SetInfoVersion(version);
        }

        void SaveDradarelCourseExtendInfoVersion(int version)
        {
            if (_dradarelCourse != null)
                _dradarelCourse.SetExtInfoVersion(version);
        }

        /// <summary>
        /// Stores the question's cloud info version so later uploads see it as unchanged.
        /// </summary>
        void SaveDradarelQuestionInfoVersion(DradarelQuestion dradarelQuestion, int version)
        {
            dradarelQuestion.SetMetadataVersion(version);
        }

        /// <summary>
        /// Picks the questions to upload by matching each cloud entry against local questions by
        /// guid. A question with no local or cloud id gets a full upload; one known to the cloud
        /// gets an info-only upload when versions differ. E.g. local Id 0, cloud QuestionId 17,
        /// local version 3, cloud InfoVersion 2 gives AllInfo false; equal versions add nothing.
        /// </summary>
        IList<UploadQuestionInfo> GetNeedUploadQuestionList(IList<QuestionVersionInfoModel> questionGuidList)
        {
            var list = new List<UploadQuestionInfo>();
            // No cloud entries means nothing is queued; SetCategory still runs on the empty list.
            if (questionGuidList == null || questionGuidList.Count == 0)
            {
            }
            else
            {
                var dradarelQuestions = _dradarelCourse.GetCourseQuestions();
                int CourseQuestionCount = dradarelQuestions.Count();
                foreach (var item in questionGuidList)
                {
                    // Scans all local questions for each cloud entry, so the cost is cloud entries
                    // times local questions.
                    for (int i = 0; i < CourseQuestionCount; ++i)
                    {
                        var info = dradarelQuestions.QuestionBaseInfo(i);
                        if (info.Guid == item.Guid)
                        {
                            var dradarel = dradarelQuestions.Find(info.Guid);
                            // A guid with no local object cannot be uploaded, so it is left out of
                            // the queue.
                            if (dradarel == null)
                            {
                                continue;
                            }
                            //先判断id,判断是否需要，上传网络题目信息
                            if (info.Id <= 0 && item.QuestionId == 0)
                            {
                                //本地的新建试题，需要全部上传全部信息

                                var info2 = new UploadQuestionInfo
                                {
                                    DradarelQuestion = dradarel,
                                    CourseId = _courseInfoModel.CourseId,
                                    AllInfo = true
                                };
                                list.Add(info2);
                            }
                            else if (((info.Id <= 0 && item.QuestionId > 0) || info.Id > 0) && info.Version != item.InfoVersion)
                            {
                                //本地已经同步过的in非客观题引用增加细分库，也需要上传，只上传info
                                var info2 = new UploadQuestionInfo
                                {
                                    DradarelQuestion = dradarel,
                                    CourseId = _courseInfoModel.CourseId,
                                    AllInfo = false
                                };
                                list.Add(info2);
                            }
                        }
                    }
                }
            }
            // Fills in missing categories before any question command reads them.
            SetCategory(_dradarelCourse, list);
            return list;
        }

        /// <summary>
        /// Gives each queued question with subject 0 the course's study stage, grade and subject,
        /// plus their names, so question commands send a category; questions that already have a
        /// subject keep theirs.
        /// </summary>
        void SetCategory(DradarelCourse course, IList<UploadQuestionInfo> list)
        {
            if (course == null) return;
            var courseInfo = course.CourseInfo();
            foreach (var info in list)
            {
                var dradarel = info.DradarelQuestion;
                if (dradarel.Category().Subject == 0)
                {
                    var c = new DradarelCourseCategory();
                    c.StudyStage = courseInfo.study_stage;
                    c.Grade = courseInfo.grade;
                    c.Subject = courseInfo.subject_type;
                    dradarel.SetCategory(c);

                    var cName = new DradarelCourseCategoryName();
                    cName.study_stage_name = courseInfo.study_stage_name;
                    cName.grade_name = courseInfo.grade_name;
                    cName.subject_name = courseInfo.subject_name;
                    dradarel.SetCategoryName(cName);
                }
            }
        }

        /// <summary>
        /// Posts the first cloud check with the course guid, the question guids and the teacher id;
        /// GetCourseInfo_NotifyResult continues the chain.
        /// </summary>
        void PostGetCourseInfoCommand(string guid, IList<string> questionGuidList)
        {
            var cmd = new CommandOfGetCloudCourseInfo
            {
                DeliveryParam = new CheckCourseInfoParams
                {
                    Guid = guid,
                    QuestionGuidList = questionGuidList,
                    TeacherId = UserConfigInfos.Instance().Id
                }
            };
            cmd.NotifyResult += GetCourseInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <remarks>
        /// 逻辑比较复杂：
        /// 首先判断课件信息在云端是否存在 
        /// v=0，云端不存在该课件，则上传；
        /// v>0，云端存在该课件，
        ///  -判断课件信息是否发生变化(课件、课件信息，扩展信息，试题【对比每道试题信息版本是否一致】)，
        ///  -发生变化，提示是否覆盖上传，且根据引用的试题删除云端对应课件信息指向的试题。
        /// -未发生变化，根据引用的试题删除云端对应课件信息指向的试题，继续上传。
        /// </remarks>
        void GetCourseInfo_NotifyResult(Command cmd)
        {
            // Cancel and failure end the run here, before any cloud data is changed.
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.GetCourseInfo, _classList != null);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.GetCourseInfo, _classList != null);
                return;
            }

            _courseInfoModel = (CloudCourseInfoModel)cmd.Model;
            // Built before the branch below because both the update and new course paths reach
            // HandleUploadQuestion, which reads this queue.
            _needUploadQuestionInfoList = GetNeedUploadQuestionList(_courseInfoModel.QuestionGuidList);

            // A positive id means the cloud already has this course; it becomes the publishing id.
            if (_courseInfoModel.CourseId > 0)
            {
                _courseId = _courseInfoModel.CourseId;
                // Asks before overwriting only when something differs; declining ends the run as
                // Cancel.
                if (CourseHasChanged(_courseInfoModel))
                {
                    var result = MessageBox.Show(Application.Current.MainWindow, "云端已存在该课件，是否需要覆盖上传？", "提示", MessageBoxButton.YesNo);
                    if (result != MessageBoxResult.Yes)
                    {
                        OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.GetCourseInfo, _classList != null);
                        return;
                    }
                }
                // An existing course first loses the cloud questions it no longer references.
                Upload(UploadPartType.DelQuestion);
            }
            else
            {
                // A new course skips the delete step and uploads its content directly.
                Upload(UploadPartType.UploadCourseContent);
            }
        }

        #region 相应事件

        /// <summary>
        /// Runs one step: reports its text and progress, then calls its handler. Handlers that skip
        /// a step call Upload again on the same stack, so an exception is caught by the innermost
        /// Upload and reported once with that step's type.
        /// </summary>
        void Upload(UploadPartType type)
        {
            OnUploadStep(type);
            OnUploadProgress(type);
            try
            {
                _actions[type]();
            }
            catch (Exception ex)
            {
                Log.LogHelper.WriteException(ex);
                OnUploadCompleted(UploadResultType.Failed, "上传或发布过程中出现异常", type, _classList != null);
            }
        }
        #region Actions

        /// <summary>
        /// When questions are missing locally the user may stop; answering No ends the run as
        /// Cancel with an empty message.
        /// </summary>
        void HandleGetCourseInfo()
        {
            var info = _dradarelCourse.CourseInfo();
            var questionGuidList = GetQuestionGuidList(ref _dradarelCourse);
            if (_hasNullQuestion)
            {
                var result = MessageBox.Show(Application.Current.MainWindow, "包含的本地试题已经被删除！\n是否仍然上传？", "提示", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    OnUploadCompleted(UploadResultType.Cancel, "", UploadPartType.GetCourseInfo, _classList != null);
                    return;
                }
            }
            PostGetCourseInfoCommand(info.guid, questionGuidList);
        }

        /// <summary>
        /// Deletes cloud questions the course no longer references; with none to delete it goes
        /// straight to the content upload.
        /// </summary>
        void HandleDelQuestion()
        {
            if (_courseInfoModel.DeleQuestionIdList != null && _courseInfoModel.DeleQuestionIdList.Count > 0)
            {
                PostDelCloudCourseQuestionListCommand(_courseInfoModel.CourseId, _courseInfoModel.DeleQuestionIdList);
            }
            else
            {
                Upload(UploadPartType.UploadCourseContent);
            }
        }

        /// <summary>
        /// Uploads the content zip only when the cloud content version differs from the local one;
        /// otherwise it skips AddCourseContent too and goes to AddCourseInfo.
        /// </summary>
        void HandleUploadCourseContent()
        {
            var version = _dradarelCourse.CourseVersion();
            if (_courseInfoModel.ContentVersion != version.content_version)
            {
                var file = _dradarelCourse.ContentZipFile();
                PostUploadCourseCommand(file);
            }
            else
            {
                Upload(UploadPartType.AddCourseInfo);
            }
        }

        /// <summary>
        /// Registers the uploaded content with the cloud using the URLs from _uploadCourseModel, so
        /// it must follow a successful UploadCourse_NotifyResult.
        /// </summary>
        void HandleAddCourseContent()
        {
            var info = _dradarelCourse.CourseInfo();
            // duration / 1000 is integer division, so 65432 gives 65.
            PostAddCourseContentCommand(info.guid, info.duration / 1000, _uploadCourseModel.PicUrl, _uploadCourseModel.VideoUrl, _uploadCourseModel.SourceFileUrl, info.content_type);
        }

        /// <summary>
        /// Sends name, subject, stage, grade and tag only when the cloud info version differs from
        /// the local one.
        /// </summary>
        void HandleAddCourseInfo()
        {
            var version = _dradarelCourse.CourseVersion();
            var info = _dradarelCourse.CourseInfo();

            if (_courseInfoModel.InfoVersion != version.info_version)
            {
                PostAddCourseInfoCommand(info.name, info.subject_type, info.guid, info.study_stage, info.grade, info.tag);
            }
            else
            {
                Upload(UploadPartType.UploadExtendInfo);
            }
        }

        /// <summary>
        /// Uploads the extend info zip only when the extend versions differ; otherwise questions
        /// come next.
        /// </summary>
        void HandleUploadExtendInfo()
        {
            var version = _dradarelCourse.CourseVersion();
            if (_courseInfoModel.ExtendVersion != version.ext_info_version)
            {
                var file = _dradarelCourse.ExtInfoZipFile();
                PostUploadCourseExtendInfoCommand(file);
            }
            else
            {
                Upload(UploadPartType.UploadQuestion);
            }
        }

        /// <summary>
        /// Registers the uploaded extend info with its guid, file URL from _courseExtInfoModel and
        /// item count.
        /// </summary>
        void HandleAddExtendInfo()
        {
            var info = _dradarelCourse.CourseInfo();
            var extInfo = _dradarelCourse.ExtInfo();
            PostAddCourseExtendInfoCommand(info.guid, extInfo.Guid(), _courseExtInfoModel.SourceFileUrl, extInfo.Count());
        }

        /// <summary>
        /// Moves a resource course out of the associated manager before publishing, so this happens
        /// even when there are no classes to publish to.
        /// </summary>
        void HandlePublishClass()
        {
            MoveCourseFromAssociateCourseManager();
            // Null or empty class list means there is nothing to publish and the run completes.
            if (_classList == null || _classList.Count == 0)
            {
                Upload(UploadPartType.Compeleted);
            }
            else
            {
                PostPublishCourseToClassListCommand();
            }
        }

        void HandleCompeleted()
        {
            OnUploadCompleted(UploadResultType.Succeed, string.Empty, UploadPartType.Compeleted, _classList != null);
        }

        /// <summary>
        /// The course counts as changed if any of the three versions differ, any shared question's
        /// version differs, or the cloud holds questions to delete. E.g. all versions equal but
        /// DeleQuestionIdList has one id gives true.
        /// </summary>
        bool CourseHasChanged(CloudCourseInfoModel courseInfo)
        {
            if (courseInfo == null) return false;
            var version = _dradarelCourse.CourseVersion();
            var qHasChange = QuestionHasChanged(courseInfo.QuestionGuidList);
            if (courseInfo.ContentVersion == version.content_version && courseInfo.InfoVersion == version.info_version &&
                courseInfo.ExtendVersion == version.ext_info_version && !qHasChange)
            {
                if (courseInfo.DeleQuestionIdList != null && courseInfo.DeleQuestionIdList.Count > 0)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Registers the head question, whose zip was just uploaded, using its first sub-question's
        /// answer, type and guid. A question with no sub-questions is logged and dropped from the
        /// queue, and the loop goes on with the next one.
        /// </summary>
        void HandleAddQuestion()
        {
            var question = _needUploadQuestionInfoList[0].DradarelQuestion;
            var subQuestionCount = question.GetSubQuestionCount();
            if (subQuestionCount <= 0)
            {
                Log.LogHelper.Write(string.Format("试题的SubQuestionCount==0,guid:{0},type:{1}", question.QuestionGuid(), question.Type()));
                _needUploadQuestionInfoList.Remove(_needUploadQuestionInfoList[0]);
                Upload(UploadPartType.UploadQuestion);
                return;
            }
            var info = question.GetSubQuestionInfo(0);
            var category = question.Category();
            var name = question.Name();
            PostAddCloudQuestionCommand(_courseId, _uploadQuestionModel.SourceFileUrl, (short)info.objective_answer, info.type, info.guid,
                category.StudyStage, category.Grade, category.Subject, name);
        }

        /// <summary>
        /// Sends only guid, category and name for the head question, used for info-only uploads and
        /// for full uploads of non-app question types.
        /// </summary>
        void HandleAddQuestionInfo()
        {
            var question = _needUploadQuestionInfoList[0].DradarelQuestion;
            var guid = question.QuestionGuid();
            var category = question.Category();
            var name = question.Name();
            PostAddCloudQuestionInfoCommand(guid, category.StudyStage, category.Grade, category.Subject, name);
        }

        /// <summary>
        /// Question loop: while the queue has items, a full upload of an app question type uploads
        /// its zip first; any other item goes to AddQuestionInfo. An empty queue moves on to
        /// linking questions to the course.
        /// </summary>
        void HandleUploadQuestion()
        {
            if (_needUploadQuestionInfoList != null && _needUploadQuestionInfoList.Count > 0)
            {
                var info = _needUploadQuestionInfoList[0];
                var allInfo = info.AllInfo;
                var question = info.DradarelQuestion;
                if (allInfo && question.IsAppQuestionType())
                {
                    var file = question.QuestionZipFile();
                    PostUploadQuestionCommand(file);
                }
                else
                {
                    Upload(UploadPartType.AddQuestionInfo);
                }
            }
            else
            {
                Upload(UploadPartType.AddCloudCourseQuestion);
            }
        }

        /// <summary>
        /// Links the course to every question that has a cloud id or a local object; with none it
        /// goes straight to publishing.
        /// </summary>
        void HandleAddCloudCourseQuestion()
        {
            var guidList = GetAddCloudCourseQuestionGuidList();
            if (guidList == null || guidList.Count == 0)
            {
                Upload(UploadPartType.PublishClass);
                return;
            }
            var info = _dradarelCourse.CourseInfo();
            PostAddCloudCourseQuestionCommand(info.guid, guidList);
        }

        #endregion

        /// <summary>
        /// True when some local question matches a cloud entry by guid with a different info
        /// version; local questions missing from the cloud list do not count here.
        /// </summary>
        bool QuestionHasChanged(IList<QuestionVersionInfoModel> list)
        {
            if (list == null || list.Count == 0)
            {
                return false;
            }

            var dradarelQuestions = _dradarelCourse.GetCourseQuestions();
            if (dradarelQuestions == null)
            {
                return false;
            }
            var count = dradarelQuestions.Count();
            if (count == 0)
            {
                return false;
            }

            for (int i = 0; i < count; ++i)
            {
                var info = dradarelQuestions.QuestionBaseInfo(i);
                // E.g. local version 4 against cloud InfoVersion 3 for the same guid returns true
                // at once.
                if (list.Any(t2 => info.Guid == t2.Guid && info.Version != t2.InfoVersion))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region UploadCourse

        /// <summary>
        /// Uploads the course content zip at path; the callback keeps the returned URLs.
        /// </summary>
        void PostUploadCourseCommand(string path)
        {
            var cmd = new CommandOfUploadCourse
            {
                DeliveryParam = path,
            };
            cmd.NotifyResult += UploadCourse_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Keeps the upload result for HandleAddCourseContent before moving on to it.
        /// </summary>
        void UploadCourse_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.UploadCourseContent, _classList != null);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.UploadCourseContent, _classList != null);
                return;
            }
            _uploadCourseModel = (UploadCourseModel)cmd.Model;
            Upload(UploadPartType.AddCourseContent);
        }
        #endregion

        #region AddCourseContent

        void PostAddCourseContentCommand(string guid, int duration, string picUrl, string videoUrl, string sourceFileUrl, DradarelCourseContentType type)
        {
            var cmd = new CommandOfAddCloudCourseContent
            {
                DeliveryParam = new CloudCourseContentParams
                {
                    Duration = duration,
                    Guid = guid,
                    ThumbFileName = picUrl,
                    StreamFileName = videoUrl,
                    FileName = sourceFileUrl,
                    Type = type,
                    TeacherId = UserConfigInfos.Instance().Id
                }
            };
            cmd.NotifyResult += AddCourseContent_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Saves the cloud id and content version locally; a failed local save ends the run as
        /// Failed even though the cloud step succeeded.
        /// </summary>
        void AddCourseContent_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.AddCourseContent, _classList != null);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.AddCourseContent, _classList != null);
                return;
            }

            var model = (CloudCourseIdAndVersionModel)cmd.Model;
            _courseId = model.CourseId;
            // The version is set before the id and course are saved, so the save below also writes
            // the new version.
            SaveDradarelCourseVersion((int)model.Version);
            var r = SaveDradarelCourseId(model.CourseId);
            if (r != 0)
            {
                OnUploadCompleted(UploadResultType.Failed, "保存课件信息失败。\n", UploadPartType.AddCourseContent, _classList != null);
                return;
            }
            Upload(UploadPartType.AddCourseInfo);
        }
        #endregion

        #region AddCourseInfo

        void PostAddCourseInfoCommand(string courseName, int subjectId, string guid, int stageId, int gradeId, string tag)
        {
            var cmd = new CommandOfAddCloudCourseInfo
            {
                DeliveryParam = new CloudCourseInfoParams
                {
                    Name = courseName,
                    SubjectId = subjectId,
                    Guid = guid,
                    TeacherId = UserConfigInfos.Instance().Id,
                    SchoolStageId = stageId,
                    GradeId = gradeId,
                    Tag = tag,
                }
            };
            cmd.NotifyResult += AddCourseInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Keeps the cloud's new info version locally, then moves to the extend info.
        /// </summary>
        void AddCourseInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.AddCourseInfo, _classList != null);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.AddCourseInfo, _classList != null);
                return;
            }
            var model = (CloudCourseIdAndVersionModel)cmd.Model;
            SaveDradarelCourseInfoVersion((int)model.InfoVersion);
            Upload(UploadPartType.UploadExtendInfo);
        }
        #endregion

        #region UploadExtendInfo

        void PostUploadCourseExtendInfoCommand(string file)
        {
            var cmd = new CommandOfUploadExtInfo
            {
                DeliveryParam = file,
            };
            cmd.NotifyResult += UploadCourseExtendInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Keeps the upload result for HandleAddExtendInfo.
        /// </summary>
        void UploadCourseExtendInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.UploadExtendInfo, _classList != null);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.UploadExtendInfo, _classList != null);
                return;
            }

            _courseExtInfoModel = (UploadCourseExtInfoModel)cmd.Model;
            Upload(UploadPartType.AddExtendInfo);
        }
        #endregion

        #region AddExtendInfo

        void PostAddCourseExtendInfoCommand(string guid, string extGuid, string fileName, int extendNum)
        {
            var cmd = new CommandOfAddCloudCourseExtendInfo
            {
                DeliveryParam = new CloudCourseExtendInfoParams
                {
                    Guid = guid,
                    ExtendFileName = fileName,
                    ExtendGuid = extGuid,
                    ExtendNum = extendNum,
                }
            };
            cmd.NotifyResult += AddCourseExtendInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Keeps the cloud's new extend version locally, then starts the question loop.
        /// </summary>
        void AddCourseExtendInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.AddExtendInfo, _classList != null);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.AddExtendInfo, _classList != null);
                return;
            }
            var model = (CloudCourseIdAndVersionModel)cmd.Model;
            SaveDradarelCourseExtendInfoVersion((int)model.ExtendVersion);
            Upload(UploadPartType.UploadQuestion);
        }
        #endregion

        #region UploadQuestion

        /// <summary>
        /// Uploads one question zip; the callback keeps its URL for HandleAddQuestion.
        /// </summary>
        void PostUploadQuestionCommand(string path)
        {
            var cmd = new CommandOfUploadQuestion
            {
                DeliveryParam = path,
            };
            cmd.NotifyResult += UploadQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// After a successful upload the head question goes to AddQuestion, not back to the loop.
        /// </summary>
        void UploadQuestion_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.UploadQuestion, _classList != null);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.UploadQuestion, _classList != null);
                return;
            }

            _uploadQuestionModel = (UploadCourseModel)cmd.Model;
            Upload(UploadPartType.AddQuestion);
        }
        #endregion

        #region MoveCourseFromAssociateCourseManager

        /// <summary>
        /// Only resource courses are moved; the notify event fires only when the manager returns a
        /// non-null result.
        /// </summary>
        void MoveCourseFromAssociateCourseManager()
        {
            if (_sourceType != CourseSourceType.Resource)
            {
                return;
            }
            if (_dradarelCourse == null) return;
            var guid = _dradarelCourse.CourseGuid();
            var r = App.LocalDradarelCourseManager().MoveCourseFromAssociateCourseManager(guid);
            if (r != null)
            {
                OnMoveCourseFromAssociateCourseManagerNotify(guid);
            }
        }
        #endregion

        #region AddCloudCourseQuestion

        /// <summary>
        /// Guid and file name go through the UTF-8 URL converter; the name is sent as given.
        /// </summary>
        void PostAddCloudQuestionCommand(int courseId, string fileName, short answer, QuestionType type, string guid, int stagedId, int gradeId, int subjectId, string name)
        {
            var cmd = new CommandOfAddCloudQuestion
            {
                DeliveryParam = new CloudQuestionParams
                {
                    CourseId = courseId,
                    RightAnswer = answer,
                    QuestionType = type,
                    TeacherId = UserConfigInfos.Instance().Id,
                    Guid = DradarelStringConverter.GetUrlUtf8String(guid),
                    FileName = DradarelStringConverter.GetUrlUtf8String(fileName),
                    SchoolStageId = stagedId,
                    GradeId = gradeId,
                    SubjectId = subjectId,
                    Name = name,
                }
            };
            cmd.NotifyResult += AddCloudQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Saves the cloud version on the head question, removes it and returns to the loop for the
        /// next one.
        /// </summary>
        void AddCloudQuestion_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.AddQuestion, _classList != null);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.AddQuestion, _classList != null);
                return;
            }

            var model = (CloudQuestionIdAndVersionModel)cmd.Model;
            var question = _needUploadQuestionInfoList[0].DradarelQuestion;
            SaveDradarelQuestionInfoVersion(question, (int)model.InfoVersion);
            // Removing the head is what moves the loop forward; without it the same question would
            // be uploaded again.
            _needUploadQuestionInfoList.Remove(_needUploadQuestionInfoList[0]);
            Upload(UploadPartType.UploadQuestion);
        }

        void PostAddCloudQuestionInfoCommand(string guid, int stagedId, int gradeId, int subjectId, string name)
        {
            var cmd = new CommandOfAddCloudQuestionInfo
            {
                DeliveryParam = new CloudQuestionInfoParams
                {
                    Guid = guid,
                    TeacherId = UserConfigInfos.Instance().Id,
                    SchoolStageId = stagedId,
                    GradeId = gradeId,
                    SubjectId = subjectId,
                    Name = name,
                }
            };
            cmd.NotifyResult += AddCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Same as AddCloudQuestion_NotifyResult, after an info-only upload.
        /// </summary>
        void AddCloudQuestionInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.AddQuestionInfo, _classList != null);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.AddQuestionInfo, _classList != null);
                return;
            }

            var model = (CloudQuestionIdAndVersionModel)cmd.Model;
            var question = _needUploadQuestionInfoList[0].DradarelQuestion;
            SaveDradarelQuestionInfoVersion(question, (int)model.InfoVersion);
            _needUploadQuestionInfoList.Remove(_needUploadQuestionInfoList[0]);
            Upload(UploadPartType.UploadQuestion);
        }
        #endregion

        #region DelCloudCourseQuestionList

        /// <summary>
        /// Deletes the listed question ids from the cloud course.
        /// </summary>
        void PostDelCloudCourseQuestionListCommand(int id, IList<int> questionIdList)
        {
            var cmd = new CommandOfDelCloudCourseQuestionList
            {
                DeliveryParam = new DelCloudCourseQuestionParams
                {
                    CourseId = id,
                    QuestionIdList = questionIdList,
                }
            };
            cmd.NotifyResult += DelCloudCourseQuestionList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// After deletion the content upload follows, as for a new course.
        /// </summary>
        void DelCloudCourseQuestionList_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.DelQuestion, _classList != null);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.DelQuestion, _classList != null);
                return;
            }

            Upload(UploadPartType.UploadCourseContent);
        }
        #endregion

        #region AddCloudCourseQuestionList

        /// <summary>
        /// Sends the course guid in the URI and the question guids as the body.
        /// </summary>
        void PostAddCloudCourseQuestionCommand(string guid, IList<string> questionGuidList)
        {
            var cmd = new CommandOfAddCloudCourseQuestion
            {
                UriParam = guid,
                DeliveryParam = questionGuidList,
            };
            cmd.NotifyResult += AddCloudCourseQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Linking done, publishing follows.
        /// </summary>
        void AddCloudCourseQuestion_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.AddCloudCourseQuestion, _classList != null);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.AddCloudCourseQuestion, _classList != null);
                return;
            }

            Upload(UploadPartType.PublishClass);
        }

        #endregion

        #region PublishCourseToClassList

        /// <summary>
        /// Resource courses are published with the school course command, which also needs the
        /// account id; other sources use the cloud course command. Both send _courseId and the
        /// class list.
        /// </summary>
        void PostPublishCourseToClassListCommand()
        {
            if (_sourceType != CourseSourceType.Resource)
            {
                var cmd = new CommandOfAddCloudCourseToClassList
                {
                    DeliveryParam = new AddCourseToClassListParams
                    {
                        CourseId = _courseId,
                        ClassTimeList = _classList,
                    }
                };
                cmd.NotifyResult += PublishCourseToClassList_NotifyResult;
                BusinessCommandManager.Start(cmd);
            }
            else
            {
                var cmd = new CommandOfAddSchoolCourseToClassList
                {
                    DeliveryParam = new AddCourseToSchoolClassListParams
                    {
                        AccountId = UserConfigInfos.Instance().Id,
                        CourseId = _courseId,
                        ClassTimeList = _classList,
                    }
                };
                cmd.NotifyResult += PublishCourseToClassList_NotifyResult;
                BusinessCommandManager.Start(cmd);
            }
        }

        /// <summary>
        /// A successful publish completes the run.
        /// </summary>
        void PublishCourseToClassList_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.PublishClass, _classList != null);
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.PublishClass, _classList != null);
                return;
            }

            Upload(UploadPartType.Compeleted);
        }

        /// <summary>
        /// Raised with the course guid after a resource course is moved out of the associated
        /// manager.
        /// </summary>
        public event MoveCourseFromAssociateCourseManagerNotifyEventHandle MoveCourseFromAssociateCourseManagerNotify;

        protected virtual void OnMoveCourseFromAssociateCourseManagerNotify(string guid)
        {
            var eventHandler = MoveCourseFromAssociateCourseManagerNotify;
            if (eventHandler != null)
                eventHandler(guid);
        }


        #endregion
        #endregion
    }
}
