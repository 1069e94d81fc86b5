/*
 * Uploads a local course and its questions to the cloud and can publish it to classes. The work
 * runs as a chain of asynchronous commands: Upload handles one step, posts a command through
 * BusinessCommandManager.Start, and that command's NotifyResult handler calls Upload with the next
 * step. Steps whose data has not changed call Upload directly for the next step. Results from one
 * step are kept in fields for later steps, such as the course check reply, the queue of questions
 * still to send and the file URLs returned by uploads. Callers follow the run through the
 * UploadStep, UploadProgress and UploadCompleted events. UploadCompleted fires once per run, with
 * Cancel, Failed, Completed or Published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using VeldaRel.Business.Model;
using VeldaRel.Business;
using VeldaRel.Log;
using VeldaRel.Utility;
using VeldaRel.Bridger;
using VeldaRel.Pages.Course;
using VeldaRel.Pages.LocalResource;
using VeldaRel.Common;
using System.ComponentModel;
using VeldaRel.Business.Params;
using VeldaRel.Business.DTO;
using VeldaRel.Business.ViewModel;

using RadWindow = Telerik.Windows.Controls.RadWindow;

namespace VeldaRel.Pages.Teacher
{
    public class CourseUploader
    {
        /// <summary>
        /// Starts a run. A Local source goes through the whole chain, beginning with the course
        /// check. Any other source goes straight to publishing, using the courseId and classList
        /// given here. A Local run overwrites _courseId with the server's id once the check or the
        /// content step returns one.
        /// </summary>
        public void UploadCourse(CourseSourceType type, DradarelCourse dradarelCourse, int courseId = 0, IList<int> classList = null)
        {
            // Cleared first so that a CancelUpload from an earlier run cannot stop this one.
            _cancel = false;
            _dradarelCourse = dradarelCourse;
            _sourceType = type;
            _classList = classList;
            _courseId = courseId;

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
        /// Only sets a flag. A command already posted still finishes, and the next NotifyResult
        /// handler to run reports Cancel. Steps that move on without posting a command, such as
        /// publishing with no classes, never read the flag.
        /// </summary>
        public void CancelUpload()
        {
            _cancel = true;
        }

        /// <summary>
        /// 上传过程进度改变前触发的事件类型
        /// </summary>
        public event UploadProgressEventHandle UploadProgress;
        /// <summary>
        /// 上传过程进度改变前触发的事件
        /// </summary>
        /// <param name="progress">上传过程的进度 从0.0 到 1.0</param>
        protected virtual void OnUploadProgress(double progress)
        {
            if (UploadProgress != null)
                UploadProgress(progress);
        }
        /// <summary>
        /// Turns a step into a fraction between 0 and 1 for UploadProgress. AddQuestion and
        /// AddQuestionInfo both report 0.7. A step not listed here reports 0.
        /// </summary>
        private void OnUploadProgress(UploadPartType type)
        {
            double progress = 0;
            switch (type)
            {
                case UploadPartType.GetCourseInfo:
                    progress = 0;
                    break;
                case UploadPartType.DelQuestion:
                    progress = 0.1;
                    break;
                case UploadPartType.UploadCourseContent:
                    progress = 0.2;
                    break;
                case UploadPartType.AddCourseContent:
                    progress = 0.3;
                    break;
                case UploadPartType.AddCourseInfo:
                    progress = 0.4;
                    break;
                case UploadPartType.UploadExtendInfo:
                    progress = 0.45;
                    break;
                case UploadPartType.AddExtendInfo:
                    progress = 0.5;
                    break;
                case UploadPartType.UploadQuestion:
                    progress = 0.6;
                    break;
                case UploadPartType.AddQuestion:
                    progress = 0.7;
                    break;
                case UploadPartType.AddQuestionInfo:
                    progress = 0.7;
                    break;
                case UploadPartType.AddCloudCourseQuestion:
                    progress = 0.8;
                    break;
                case UploadPartType.PublishClass:
                    progress = 0.9;
                    break;
                case UploadPartType.Compeleted:
                    progress = 1.0;
                    break;
            }
            OnUploadProgress(progress);
        }

        /// <summary>
        /// 上传过程中步骤改变前触发的事件类型
        /// </summary>
        public event UploadStepEventHandle UploadStep;
        /// <summary>
        /// 上传过程中步骤改变前触发的事件
        /// </summary>
        /// <param name="step">上传步骤的描述</param>
        protected virtual void OnUploadStep(string step)
        {
            if (UploadStep != null)
                UploadStep(step);
        }
        /// <summary>
        /// Turns a step into the display text sent through UploadStep. A step not listed here sends
        /// an empty string.
        /// </summary>
        private void OnUploadStep(UploadPartType type)
        {
            string step = string.Empty;
            switch (type)
            {
                case UploadPartType.GetCourseInfo:
                    step = "检查课件信息";
                    break;
                case UploadPartType.DelQuestion:
                    step = "删除试题";
                    break;
                case UploadPartType.UploadCourseContent:
                    step = "上传课件内容";
                    break;
                case UploadPartType.AddCourseContent:
                    step = "添加课件内容";
                    break;
                case UploadPartType.AddCourseInfo:
                    step = "添加课件信息";
                    break;
                case UploadPartType.UploadExtendInfo:
                    step = "上传课件扩展信息";
                    break;
                case UploadPartType.AddExtendInfo:
                    step = "添加课件扩展信息";
                    break;
                case UploadPartType.UploadQuestion:
                    step = "上传课件试题";
                    break;
                case UploadPartType.AddQuestion:
                    step = "添加课件试题";
                    break;
                case UploadPartType.AddQuestionInfo:
                    step = "添加试题信息";
                    break;
                case UploadPartType.AddCloudCourseQuestion:
                    step = "建立课件试题关系";
                    break;
                case UploadPartType.PublishClass:
                    step = "发布课件到班级";
                    break;
                case UploadPartType.Compeleted:
                    step = "完成上传";
                    break;
            }
            OnUploadStep(step);
        }

        /// <summary>
        /// 上传过程中已经完成后触发的事件类型
        /// </summary>
        public event UploadCompletedEventHandle UploadCompleted;
        /// <summary>
        /// 上传过程中已经完成后触发的事件
        /// </summary>
        /// <param name="result">上传的结果类型</param>
        /// <param name="errormessage">错误信息</param>
        /// <param name="type">上传步骤的类型</param>
        protected virtual void OnUploadCompleted(UploadResultType result, string errormessage, UploadPartType type)
        {
            if (UploadCompleted != null)
                UploadCompleted(result, errormessage, type);
        }


        /// <summary>
        /// Builds the question guid list sent with the course check, and sets _hasNullQuestion when
        /// a question is left out. A question with a positive id is added without a lookup. A
        /// question whose id is 0 or less is added only if Find locates it. Example: ids 5, 0
        /// (found) and 0 (not found) give two guids, and the flag is set.
        /// </summary>
        private IList<string> GetQuestionGuidList(ref DradarelCourse course)
        {
            // Reset on every call so a missing question from an earlier run does not trigger the
            // prompt again.
            _hasNullQuestion = false;
            DradarelQuestions dradarelQuestions = course.GetCourseQuestions();
            int count = dradarelQuestions.Count();
            List<string> list = new List<string>();
            for (int i = 0; i < count; i++)
            {
                DradarelQuestionBaseInfo info = dradarelQuestions.QuestionBaseInfo(i);
                if (info.id <= 0)
                {
                    DradarelQuestion question = dradarelQuestions.Find(info.guid);
                    if (question == null)
                    {
                        _hasNullQuestion = true;
                        continue;
                    }
                }
                list.Add(info.guid);
            }
            return list;
        }

        /// <summary>
        /// Builds the guid list for the course–question relation step, using the same filter as
        /// GetQuestionGuidList but leaving _hasNullQuestion untouched. It returns null when there
        /// is no course or no questions, and the caller treats null the same as an empty list.
        /// </summary>
        private IList<string> GetAddCloudCourseQuestionGuidList()
        {
            if (_dradarelCourse == null) return null;
            DradarelQuestions dradarelQuestions = _dradarelCourse.GetCourseQuestions();
            int count = dradarelQuestions.Count();
            if (count <= 0) return null;

            List<string> list = new List<string>();
            for (int i = 0; i < count; i++)
            {
                DradarelQuestionBaseInfo info = dradarelQuestions.QuestionBaseInfo(i);
                if (info.id <= 0)
                {
                    DradarelQuestion question = dradarelQuestions.Find(info.guid);
                    if (question != null)
                    {
                        list.Add(info.guid);
                    }
                    continue;
                }

                list.Add(info.guid);
            }

            return list;
        }

        /// <summary>
        /// Writes the server id into the local course through an unchecked uint cast. It then
        /// returns the result of SaveCourseInfo so AddCourseContent_NotifyResult can stop the run
        /// when that result is not 0.
        /// </summary>
        private int SaveDradarelCourseId(int courseId)
        {
            if (_dradarelCourse == null) return 0;
            _dradarelCourse.SetCourseId((uint)courseId);
            int result = _dradarelCourse.SaveCourseInfo();
            return result;
        }

        /// <summary>
        /// This setter and the two below store a version returned by the server on the local
        /// course. The comparisons in Upload and CourseHasChanged read versions back through
        /// CourseVersion(), so a stored version lets a later run find that part matching.
        /// </summary>
        private void SaveDradarelCourseVersion(int version)
        {
            if (_dradarelCourse != null)
                _dradarelCourse.SetContentVersion(version);
        }

        private void SaveDradarelCourseInfoVersion(int version)
        {
            if (_dradarelCourse != null)
                _dradarelCourse.SetInfoVersion(version);
        }

        private void SaveDradarelCourseExtendInfoVersion(int version)
        {
            if (_dradarelCourse != null)
                _dradarelCourse.SetExtInfoVersion(version);
        }

        /// <summary>
        /// No null check here. Both callers pass the question at the head of
        /// _needUploadQuestionInfoList.
        /// </summary>
        private void SaveDradarelQuestionInfoVersion(DradarelQuestion dradarelQuestion, int version)
        {
            dradarelQuestion.SetMetadataVersion(version);
        }

        /// <summary>
        /// 获取需要上传的试题列表
        /// </summary>
        /// <param name="questionGuidList"></param>
        private IList<UploadQuestionInfo> GetNeedUploadQuestionList(IList<QuestionVersionInfoModel> questionGuidList)
        {
            List<UploadQuestionInfo> list = new List<UploadQuestionInfo>();

            if (questionGuidList == null || questionGuidList.Count == 0)
            {
            }
            else
            {
                DradarelQuestions dradarelQuestions = _dradarelCourse.GetCourseQuestions();
                int count = dradarelQuestions.Count();

                foreach (QuestionVersionInfoModel model in questionGuidList)
                {
                    for (int i = 0; i < count; i++)
                    {
                        DradarelQuestionBaseInfo info = dradarelQuestions.QuestionBaseInfo(i);
                        if (info.guid == model.Guid)
                        {
                            // A local question with no positive id is sent in full (AllInfo true)
                            // when the server gives QuestionId 0. Otherwise it is sent only when
                            // its version differs, and then without the file.
                            if (info.id <= 0)
                            {
                                DradarelQuestion question = dradarelQuestions.Find(info.guid);
                                if (question != null)
                                {
                                    if (model.QuestionId == 0)
                                    {
                                        UploadQuestionInfo uploadQuestionInfo = new UploadQuestionInfo
                                        {
                                            DradarelQuestion = question,
                                            CourseId = _courseInfoModel.CourseId,
                                            AllInfo = true
                                        };
                                        list.Add(uploadQuestionInfo);
                                    }
                                    else
                                    {
                                        if (model.InfoVersion != info.version)
                                        {
                                            UploadQuestionInfo uploadQuestionInfo = new UploadQuestionInfo
                                            {
                                                DradarelQuestion = question,
                                                CourseId = _courseInfoModel.CourseId,
                                                AllInfo = false
                                            };
                                            list.Add(uploadQuestionInfo);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                DradarelQuestion question = dradarelQuestions.Find(info.guid);
                                // A question that already has an id is queued for an info-only
                                // update when the versions differ. Example: local version 3
                                // against server InfoVersion 2 queues it with AllInfo false.
                                if (question != null && info.version != model.InfoVersion)
                                {
                                    UploadQuestionInfo uploadQuestionInfo = new UploadQuestionInfo
                                    {
                                        DradarelQuestion = question,
                                        CourseId = _courseInfoModel.CourseId,
                                        AllInfo = false
                                    };
                                    list.Add(uploadQuestionInfo);
                                }
                            }
                        }
                    }
                }
            }

            // A queued question whose category Subject is 0 takes the course's stage, grade and
            // subject, with their names. These are later sent as its category in AddQuestion and
            // AddQuestionInfo.
            if (_dradarelCourse != null)
            {
                foreach (UploadQuestionInfo info in list)
                {
                    DradarelQuestion question = info.DradarelQuestion;
                    DradarelCourseCategory category = question.Category();
                    DradarelCourseInfo courseInfo = _dradarelCourse.CourseInfo();
                    if (category.Subject == 0)
                    {
                        DradarelCourseCategory dradarelCategory = new DradarelCourseCategory{StudyStage =courseInfo.study_stage,Grade =courseInfo.grade,Subject =courseInfo.subject_type};
                        question.SetCategory(dradarelCategory);

                        DradarelCourseCategoryName dradarelCategoryName = new DradarelCourseCategoryName{
                            study_stage_name = courseInfo.study_stage_name,
                            grade_name =courseInfo.grade_name,
                            subject_name = courseInfo.subject_name};
                        question.SetCategoryName(dradarelCategoryName);
                    }
                }
            }
            return list;
        }

        #region GetCourseInfo Command
        /// <summary>
        /// 上传步骤－检查课件信息
        /// </summary>
        /// <param name="guid">课件guid</param>
        private void PostGetCourseInfoCommand(string guid, IList<string> questionGuidList)
        {
            CommandOfGetCloudCourseInfo cmd = new CommandOfGetCloudCourseInfo();
            CheckCourseInfoParams deliveryParam = new CheckCourseInfoParams
            {
                Guid = guid,
                QuestionGuidList = questionGuidList,
                TeacherId = App.UserConfigInfos().Id,
            };

            cmd.DeliveryParam = deliveryParam;
            cmd.NotifyResult += GetCourseInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Handles the check reply and picks the path for the run. The need-upload queue is built
        /// before any branch, so both paths can use it.
        /// </summary>
        void GetCourseInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.GetCourseInfo);
                return;
            }

            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.GetCourseInfo);
            }
            else
            {
                _courseInfoModel =(CloudCourseInfoModel) cmd.Model;
                // This runs before the overwrite prompt, so missing categories are already written
                // into the local questions even when the user then declines.
                _needUploadQuestionInfoList = GetNeedUploadQuestionList(_courseInfoModel.QuestionGuidList);

                // A positive CourseId means the course already exists in the cloud. Its id is
                // adopted, and the user is asked to confirm only when CourseHasChanged finds a
                // difference. A course with no changes goes on to DelQuestion without a prompt. A
                // new course skips deletion and starts with the content upload.
                if (_courseInfoModel.CourseId > 0)
                {
                    _courseId = _courseInfoModel.CourseId;

                    if (CourseHasChanged(_courseInfoModel))
                    {
                        if (MessageBox.Show(Application.Current.MainWindow, "云端已存在该课件，是否需要覆盖上传？", "提示", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.GetCourseInfo);
                            return;
                        }
                    }
                    Upload(UploadPartType.DelQuestion);
                }
                else
                {
                    Upload(UploadPartType.UploadCourseContent);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs one step of the chain. When a step has nothing to send, it calls Upload for the
        /// next step within the same call, so a course with no changes can pass through several
        /// steps before any command is posted. Each call has its own try, so an exception is
        /// reported with the step of the innermost Upload in which it was thrown.
        /// </summary>
        private void Upload(UploadPartType type)
        {
            try
            {
                switch (type)
                {
                    case UploadPartType.GetCourseInfo:
                        {
                            OnUploadStep(type);
                            OnUploadProgress(type);
                            DradarelCourseInfo courseInfo = _dradarelCourse.CourseInfo();
                            IList<string> list = GetQuestionGuidList(ref _dradarelCourse);
                            // Answering No cancels with an empty message. Answering Yes continues,
                            // and the missing questions are simply not in the guid list.
                            if (_hasNullQuestion)
                            {
                                MessageBoxResult result = MessageBox.Show(Application.Current.MainWindow, "包含的本地试题已经被删除！\n是否仍然上传？", "提示", MessageBoxButton.YesNo);
                                if (result == MessageBoxResult.No)
                                {
                                    OnUploadCompleted(UploadResultType.Cancel, "", type);
                                    return;
                                }
                            }
                            PostGetCourseInfoCommand(courseInfo.guid, list);
                        }
                        break;
                    case UploadPartType.DelQuestion:
                        {
                            OnUploadStep(type);
                            OnUploadProgress(type);

                            // The delete list comes from the check reply. When it is absent or
                            // empty, the run goes straight on to the content upload.
                            if (_courseInfoModel.DeleQuestionIdList != null && _courseInfoModel.DeleQuestionIdList.Count > 0)
                            {
                                PostDelCloudCourseQuestionListCommand(_courseInfoModel.CourseId, _courseInfoModel.DeleQuestionIdList);
                            }
                            else
                            {
                                Upload(UploadPartType.UploadCourseContent);
                            }
                        }
                        break;
                    case UploadPartType.UploadCourseContent:
                        {
                            OnUploadStep(type);
                            OnUploadProgress(type);
                            DradarelCourseVersion version = _dradarelCourse.CourseVersion();
                            // The content zip is uploaded only when the server's content version
                            // differs from the local one. When they match, the run skips both
                            // content steps and goes to the course info step.
                            if (_courseInfoModel.ContentVersion != version.content_version)
                            {
                                PostUploadCourseCommand(_dradarelCourse.ContentZipFile());
                            }
                            else
                            {
                                Upload(UploadPartType.AddCourseInfo);
                            }
                        }
                        break;
                    case UploadPartType.AddCourseContent:
                        {
                            DradarelCourseInfo dradarelCourseInfo = _dradarelCourse.CourseInfo();
                            // Depends on _uploadCourseModel, which UploadCourse_NotifyResult sets
                            // just before this step. The duration uses integer division, so 95500
                            // is sent as 95.
                            PostAddCourseContentCommand(dradarelCourseInfo.guid, dradarelCourseInfo.duration / 1000, _uploadCourseModel.PicUrl, _uploadCourseModel.VideoUrl, _uploadCourseModel.SourceFileUrl, dradarelCourseInfo.content_type);
                        }
                        break;
                    case UploadPartType.AddCourseInfo:
                        {
                            OnUploadStep(type);
                            OnUploadProgress(type);

                            DradarelCourseVersion version = _dradarelCourse.CourseVersion();
                            // The course info is sent only when the info versions differ.
                            // Otherwise the run moves on to the extended info step.
                            if (_courseInfoModel.InfoVersion != version.info_version)
                            {
                                DradarelCourseInfo dradarelCourseInfo = _dradarelCourse.CourseInfo();
                                PostAddCourseInfoCommand(dradarelCourseInfo.name, dradarelCourseInfo.subject_type, dradarelCourseInfo.guid, dradarelCourseInfo.study_stage, dradarelCourseInfo.grade, dradarelCourseInfo.tag);
                            }
                            else
                            {
                                Upload(UploadPartType.UploadExtendInfo);
                            }
                        }
                        break;
                    case UploadPartType.UploadExtendInfo:
                        {
                            OnUploadStep(type);
                            OnUploadProgress(type);
                            DradarelCourseVersion version = _dradarelCourse.CourseVersion();
                            // The extended info zip is uploaded only when the server's extended
                            // version differs from the local one. When they match, the run skips
                            // both extended info steps and goes to the questions.
                            if (_courseInfoModel.ExtendVersion != version.ext_info_version)
                            {
                                string file = _dradarelCourse.ExtInfoZipFile();
                                PostUploadCourseExtendInfoCommand(file);
                            }
                            else
                            {
                                Upload(UploadPartType.UploadQuestion);
                            }
                        }
                        break;
                    case UploadPartType.AddExtendInfo:
                        {
                            OnUploadStep(type);
                            OnUploadProgress(type);
                            DradarelCourseInfo courseInfo = _dradarelCourse.CourseInfo();
                            DradarelCourseExtInfo info = _dradarelCourse.ExtInfo();
                            // Sends the file URL returned by the extended info upload, which is
                            // held in _courseExtInfoModel.
                            PostAddCourseExtendInfoCommand(courseInfo.guid, info.Guid(), _courseExtInfoModel.SourceFileUrl, info.Count());
                        }
                        break;
                    case UploadPartType.UploadQuestion:
                        {
                            OnUploadStep(type);
                            OnUploadProgress(type);

                            // Questions are handled one at a time from the head of the queue. A
                            // full entry for an app-type question uploads its zip first, then goes
                            // to AddQuestion. Any other entry goes to AddQuestionInfo. When the
                            // queue is empty, the run moves on to the course–question relation
                            // step.
                            if (_needUploadQuestionInfoList != null && _needUploadQuestionInfoList.Count > 0)
                            {
                                DradarelQuestion question = _needUploadQuestionInfoList[0].DradarelQuestion;
                                bool allInfo = _needUploadQuestionInfoList[0].AllInfo;
                                if (allInfo && question.IsAppQuestionType())
                                {
                                    string path = question.QuestionZipFile();
                                    PostUploadQuestionCommand(path);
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
                        break;
                    case UploadPartType.AddQuestion:
                        {
                            OnUploadStep(type);
                            OnUploadProgress(type);

                            // Assumes the head of the queue is still the question whose zip was
                            // just uploaded. Nothing is removed from the queue between
                            // UploadQuestion and this step.
                            DradarelQuestion question = _needUploadQuestionInfoList[0].DradarelQuestion;
                            int count = question.GetSubQuestionCount();
                            // A question with no sub-questions is logged and removed from the
                            // queue without any server call, and the run continues with the next
                            // question.
                            if (count <= 0)
                            {
                                LogHelper.Write(string.Format("试题的SubQuestionCount==0,guid:{0},type:{1}", question.QuestionGuid(), question.Type()));
                                _needUploadQuestionInfoList.Remove(_needUploadQuestionInfoList[0]);
                                Upload(UploadPartType.UploadQuestion);
                            }
                            else
                            {
                                // Only sub-question 0 is sent, giving the answer, type and guid.
                                // The answer is cast to short.
                                DradarelSubQuestionInfo info = question.GetSubQuestionInfo(0);
                                DradarelCourseCategory category = question.Category();
                                string name = question.Name();
                                PostAddCloudQuestionCommand(_courseId,
                                                                _uploadQuestionModel.SourceFileUrl,
                                                                (short)info.objective_answer,
                                                                info.type,
                                                                info.guid,
                                                                category.StudyStage,
                                                                category.Grade,
                                                                category.Subject,
                                                                name
                                                                );
                            }
                        }
                        break;
                    case UploadPartType.AddQuestionInfo:
                        {
                            OnUploadStep(type);
                            OnUploadProgress(type);
                            // An info-only update sends the question's guid, category and name,
                            // with no file.
                            DradarelQuestion question = _needUploadQuestionInfoList[0].DradarelQuestion;
                            string guid = question.QuestionGuid();
                            DradarelCourseCategory category = question.Category();
                            string name = question.Name();
                            PostAddCloudQuestionInfoCommand(guid, category.StudyStage,category.Grade,category.Subject, name);
                        }
                        break;
                    case UploadPartType.AddCloudCourseQuestion:
                        {
                            OnUploadStep(type);
                            OnUploadProgress(type);
                            // Runs after the question queue is empty. It links every question that
                            // GetAddCloudCourseQuestionGuidList accepts, not only those uploaded
                            // in this run.
                            IList<string> questionGuidList = GetAddCloudCourseQuestionGuidList();
                            if (questionGuidList == null || questionGuidList.Count == 0)
                            {
                                Upload(UploadPartType.PublishClass);
                            }
                            else
                            {
                                DradarelCourseInfo courseInfo = _dradarelCourse.CourseInfo();
                                PostAddCloudCourseQuestionCommand(courseInfo.guid, questionGuidList);
                            }
                        }
                        break;
                    case UploadPartType.PublishClass:
                        {
                            // Called before the step events. It returns at once unless the source
                            // is Local, so runs that start here for another source leave local
                            // data untouched.
                            MoveCourseFromAssociateCourseManager();
                            OnUploadStep(type);
                            OnUploadProgress(type);

                            // With no classes, the run finishes here without posting a command.
                            if (_classList == null || _classList.Count == 0)
                            {
                                Upload(UploadPartType.Compeleted);
                            }
                            else
                            {
                                PostPublishCourseToClassListCommand();
                            }
                        }
                        break;
                    case UploadPartType.Compeleted:
                        {
                            OnUploadStep(type);
                            OnUploadProgress(type);
                            // The result depends on whether there were classes to publish to:
                            // Completed when there were none, Published when there were.
                            if (_classList == null || _classList.Count == 0)
                            {
                                OnUploadCompleted(UploadResultType.Completed, string.Empty, UploadPartType.Compeleted);
                            }
                            else
                            {
                                OnUploadCompleted(UploadResultType.Published, string.Empty, UploadPartType.Compeleted);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs the exception and ends the run as Failed with a generic message.
                LogHelper.WriteException(ex);
                OnUploadCompleted(UploadResultType.Failed, "上传或发布过程中出现异常", type);
            }
        }

        /// <summary>
        /// Returns false only when the content, info and extended versions all match, no shared
        /// question version differs, and the server has nothing to delete. Any one difference
        /// triggers the overwrite prompt.
        /// </summary>
        private bool CourseHasChanged(CloudCourseInfoModel courseInfo)
        {
            DradarelCourseVersion version = _dradarelCourse.CourseVersion();
            bool changed = QuestionHasChanged(courseInfo.QuestionGuidList);

            if ((courseInfo.ContentVersion == version.content_version)
                && (courseInfo.InfoVersion == version.info_version)
                && (courseInfo.ExtendVersion == version.ext_info_version)
                && (!changed)
                && (courseInfo.DeleQuestionIdList == null || courseInfo.DeleQuestionIdList.Count == 0)
                )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true as soon as a local question's guid appears in the server list with a
        /// different version. Local questions missing from that list do not count. A null or empty
        /// list, or a course with no questions, gives false.
        /// </summary>
        private bool QuestionHasChanged(IList<QuestionVersionInfoModel> list)
        {
            if (list == null || list.Count == 0)
            {
                return false;
            }

            DradarelQuestions dradarelQuestions = _dradarelCourse.GetCourseQuestions();
            if (dradarelQuestions == null)
            {
                return false;
            }

            int count = dradarelQuestions.Count();
            if (count == 0)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                DradarelQuestionBaseInfo info = dradarelQuestions.QuestionBaseInfo(i);
                if (list.Any(t2 => info.guid == t2.Guid && info.version != t2.InfoVersion))
                {
                    return true;
                }
            }
            return false;
        }


        #region  UploadCourseContent & AddCourseContent
        /// <summary>
        /// 上传步骤－上传课件内容
        /// </summary>
        /// <param name="path">课件内容的文件路径</param>
        private void PostUploadCourseCommand(string path)
        {
            CommandOfUploadCourse cmd = new CommandOfUploadCourse();
            cmd.DeliveryParam = path;
            cmd.NotifyResult += UploadCourse_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        /// <summary>
        /// Like every handler here, it checks the cancel flag before the result. A cancel is
        /// reported against the step whose command just returned, even if that command succeeded.
        /// </summary>
        void UploadCourse_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.UploadCourseContent);
                return;
            }

            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.UploadCourseContent);
            }
            else
            {
                _uploadCourseModel = (UploadCourseModel)cmd.Model;
                Upload(UploadPartType.AddCourseContent);
            }
        }

        /// <summary>
        /// 上传步骤－添加课件内容
        /// </summary>
        /// <param name="guid">课件guid</param>
        /// <param name="duration">课件的时长</param>
        /// <param name="sourceFileUrl">课件内容附件的文件名</param>
        private void PostAddCourseContentCommand(string guid,
                                                   int duration,
                                                   string picUrl,
                                                   string videoUrl,
                                                   string sourceFileUrl,
                                                   DradarelCourseContentType type)
        {
            CommandOfAddCloudCourseContent cmd = new CommandOfAddCloudCourseContent();

            CloudCourseContentParams deliveryParams = new CloudCourseContentParams
            {
                Duration = duration,
                Guid = guid,
                ThumbFileName = picUrl,
                StreamFileName = videoUrl,
                FileName = sourceFileUrl,
                Type = type,
                TeacherId = App.UserConfigInfos().Id,
            };

            cmd.DeliveryParam = deliveryParams;
            cmd.NotifyResult += AddCourseContent_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void AddCourseContent_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.AddCourseContent);
                return;
            }

            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.AddCourseContent);
            }
            else
            {
                // The id returned here replaces _courseId. AddQuestion and publishing use it
                // later.
                CloudCourseIdAndVersionModel models = (CloudCourseIdAndVersionModel)cmd.Model;

                _courseId = models.CourseId;

                // The content version is set on the course before SaveDradarelCourseId calls
                // SaveCourseInfo.
                SaveDradarelCourseVersion((int)models.Version);

                int result = SaveDradarelCourseId(models.CourseId);
                // SaveCourseInfo returns 0 on success, and any other value stops the run. A null
                // _dradarelCourse makes SaveDradarelCourseId return 0, which counts as success.
                if (result != 0)
                {
                    OnUploadCompleted(UploadResultType.Failed, "保存课件信息失败。\n", UploadPartType.AddCourseContent);
                    return;
                }

                Upload(UploadPartType.AddCourseInfo);
            }
        }
        #endregion

        #region  AddCourseInfo & UploadExtInfo & AddExtInfo

        /// <summary>
        /// 上传步骤－添加课件信息
        /// </summary>
        /// <param name="courseName">课件名称</param>
        /// <param name="subjectId">课件学科id</param>
        /// <param name="guid">课件guid</param>
        /// <param name="stageId">课件学段id</param>
        ///  <param name="gradeId">课件年级</param>
        /// <param name="tag">课件标签</param>
        private void PostAddCourseInfoCommand(string courseName, int subjectId, string guid, int stageId, int gradeId, string tag)
        {
            CommandOfAddCloudCourseInfo cmd = new CommandOfAddCloudCourseInfo();

            CloudCourseInfoParams deliveryParams = new CloudCourseInfoParams
                                                       {
                                                           Name = courseName,
                                                           SubjectId = subjectId,
                                                           Guid = guid,
                                                           TeacherId = App.UserConfigInfos().Id,
                                                           SchoolStageId = stageId,
                                                           GradeId = gradeId,
                                                           Tag = tag
                                                       };

            cmd.DeliveryParam = deliveryParams;
            cmd.NotifyResult += AddCourseInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void AddCourseInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.AddCourseInfo);
                return;
            }

            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.AddCourseInfo);
            }
            else
            {
                CloudCourseIdAndVersionModel models = (CloudCourseIdAndVersionModel)cmd.Model;

                // InfoVersion is narrowed to int before it is stored.
                SaveDradarelCourseInfoVersion((int)models.InfoVersion);

                Upload(UploadPartType.UploadExtendInfo);
            }
        }

        /// <summary>
        /// 上传步骤－上传课件扩展信息
        /// </summary>
        /// <param name="file">扩展信息压缩包文件名</param>
        private void PostUploadCourseExtendInfoCommand(string file)
        {
            CommandOfUploadExtInfo cmd = new CommandOfUploadExtInfo();
            cmd.DeliveryParam = file;
            cmd.NotifyResult += UploadCourseExtendInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void UploadCourseExtendInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.UploadExtendInfo);
                return;
            }

            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.UploadExtendInfo);
            }
            else
            {
                _courseExtInfoModel = (UploadCourseExtInfoModel)cmd.Model;
                Upload(UploadPartType.AddExtendInfo);
            }
        }

        /// <summary>
        /// 上传步骤－添加课件扩展信息
        /// </summary>
        /// <param name="guid">课件guid</param>
        /// <param name="extGuid">课件扩展信息guid</param>
        /// <param name="fileName">课件扩展信息附件的文件名</param>
        private void PostAddCourseExtendInfoCommand(string guid, string extGuid, string fileName, int extendNum)
        {
            CommandOfAddCloudCourseExtendInfo cmd = new CommandOfAddCloudCourseExtendInfo();

            CloudCourseExtendInfoParams cmdParam = new CloudCourseExtendInfoParams
                                                       {
                                                           Guid = guid,
                                                           ExtendFileName = fileName,
                                                           ExtendGuid = extGuid,
                                                           ExtendNum = extendNum
                                                       };

            cmd.DeliveryParam = cmdParam;
            cmd.NotifyResult += AddCourseExtendInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void AddCourseExtendInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.AddExtendInfo);
                return;
            }
            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.AddExtendInfo);
            }
            else
            {
                CloudCourseIdAndVersionModel models = (CloudCourseIdAndVersionModel)cmd.Model;
                // Stores the returned extended version, then moves on to the question queue.
                SaveDradarelCourseExtendInfoVersion((int)models.ExtendVersion);
                Upload(UploadPartType.UploadQuestion);
            }
        }
        #endregion

        #region UploadQuestion & AddQuestion &AddQuestionInfo

        /// <summary>
        /// 上传步骤－上传试题资源
        /// </summary>
        /// <param name="path">需要上传的试题资源包文件的文件路径</param>
        private void PostUploadQuestionCommand(string path)
        {
            CommandOfUploadQuestion cmd = new CommandOfUploadQuestion();
            cmd.DeliveryParam = path;
            cmd.NotifyResult += UploadQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void UploadQuestion_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.UploadQuestion);
                return;
            }

            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.UploadQuestion);
            }
            else
            {
                _uploadQuestionModel = (UploadCourseModel)cmd.Model;
                Upload(UploadPartType.AddQuestion);
            }
        }

        /// <summary>
        /// 如果是在自己本地制作的课件会执行：MoveCourseFromAssociateCourseManager.
        /// 如果是从其他地方分享过来的课件:不会执行.
        /// </summary>
        private void MoveCourseFromAssociateCourseManager()
        {
            // The notification fires only when the local course manager returns a course for this
            // guid.
            if (_sourceType != CourseSourceType.Local)
                return;

            if (_dradarelCourse == null)
                return;

            string courseGuid = _dradarelCourse.CourseGuid();
            DradarelCourse dradarelCourse = App.LocalDradarelCourseManager().MoveCourseFromAssociateCourseManager(courseGuid);

            if (dradarelCourse != null)
            {
                OnMoveCourseFromAssociateCourseManagerNotify(courseGuid);
            }

        }
        private void MoveQuestionFromAssociateQuestionManager(ref DradarelQuestion question)
        {
            string questionGuid = question.QuestionGuid();
            DradarelQuestionManager dradarelQuestionManager = App.LocalDradarelCourseManager().QuestionLibrary();
            if (dradarelQuestionManager == null)
            {
                return;
            }

            DradarelQuestion tmpViewQuestion = dradarelQuestionManager.MoveQuestionFromAssociateQuestionManager(questionGuid);
            if (tmpViewQuestion != null)
            {
                question = tmpViewQuestion;
            }
        }

        /// <summary>
        /// 上传步骤－添加课件试题资源
        /// </summary>
        /// <param name="courseId">课件Id</param>
        /// <param name="fileName">课件试题资源附件的文件名</param>
        /// <param name="answer">课件试题的答案</param>
        /// <param name="type">课件试题类型</param>
        /// <param name="guid">课件试题guid</param>
        private void PostAddCloudQuestionCommand(int courseId, string fileName, short answer, QuestionType type, string guid, int stagedId, int gradeId, int subjectId, string name)
        {
            CommandOfAddCloudQuestion cmd = new CommandOfAddCloudQuestion();

            CloudQuestionParams deliveryParam = new CloudQuestionParams
            {
                CourseId = courseId,
                RightAnswer = answer,
                QuestionType = type,
                TeacherId = App.UserConfigInfos().Id,
                Guid = DradarelStringConverter.GetUrlUtf8String(guid),
                FileName = DradarelStringConverter.GetUrlUtf8String(fileName),
                SchoolStageId = stagedId,
                GradeId = gradeId,
                SubjectId = subjectId,
                Name = name
            };

            cmd.DeliveryParam = deliveryParam;
            cmd.NotifyResult += AddCloudQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void AddCloudQuestion_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.AddQuestion);
                return;
            }

            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.AddQuestion);
            }
            else
            {
                CloudQuestionIdAndVersionModel models = (CloudQuestionIdAndVersionModel)cmd.Model;
                DradarelQuestion question = _needUploadQuestionInfoList[0].DradarelQuestion;
                // The returned version is saved on the question before it is removed from the
                // queue. UploadQuestion then takes the next question, or moves on to the relation
                // step when the queue is empty.
                SaveDradarelQuestionInfoVersion(question, (int)models.InfoVersion);
                _needUploadQuestionInfoList.Remove(_needUploadQuestionInfoList[0]);
                Upload(UploadPartType.UploadQuestion);
            }
        }

        /// <summary>
        /// 上传步骤－添加课件试题信息
        /// </summary>
        /// <param name="guid">课件试题guid</param>
        private void PostAddCloudQuestionInfoCommand(string guid, int stagedId, int gradeId, int subjectId, string name)
        {
            CommandOfAddCloudQuestionInfo cmd = new CommandOfAddCloudQuestionInfo();

            CloudQuestionInfoParams deliveryParam = new CloudQuestionInfoParams
                                                        {
                                                            Guid = guid,
                                                            TeacherId = App.UserConfigInfos().Id,
                                                            SchoolStageId = stagedId,
                                                            GradeId = gradeId,
                                                            SubjectId = subjectId,
                                                            Name = name
                                                        };

            cmd.DeliveryParam = deliveryParam;
            cmd.NotifyResult += AddCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void AddCloudQuestionInfo_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.AddQuestionInfo);
                return;
            }

            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.AddQuestionInfo);
            }
            else
            {
                CloudQuestionIdAndVersionModel models = (CloudQuestionIdAndVersionModel)cmd.Model;
                DradarelQuestion question = _needUploadQuestionInfoList[0].DradarelQuestion;
                // As in AddCloudQuestion_NotifyResult, the version is saved first, then the head
                // is removed and the chain returns to UploadQuestion.
                SaveDradarelQuestionInfoVersion(question, (int)models.InfoVersion);

                _needUploadQuestionInfoList.Remove(_needUploadQuestionInfoList[0]);
                Upload(UploadPartType.UploadQuestion);
            }
        }
        #endregion


        #region MoveCourseFromAssociateCourseManager Notify

        /// <summary>
        /// The argument is the guid of the course that the local course manager moved.
        /// </summary>
        public delegate void MoveCourseFromAssociateCourseManagerNotifyEventHandle(string guid);

        public event MoveCourseFromAssociateCourseManagerNotifyEventHandle MoveCourseFromAssociateCourseManagerNotify;

        protected virtual void OnMoveCourseFromAssociateCourseManagerNotify(string guid)
        {
            if (MoveCourseFromAssociateCourseManagerNotify != null)
                MoveCourseFromAssociateCourseManagerNotify(guid);
        }


        #endregion

        #region DelCloudCourseQuestionList
        /// <summary>
        /// 上传的删除云端课件试题列表
        /// </summary>
        /// <param name="id">课件Id</param>
        /// <param name="questionIdList">课件试题Id列表</param>
        private void PostDelCloudCourseQuestionListCommand(int id, IList<int> questionIdList)
        {
            CommandOfDelCloudCourseQuestionList cmd = new CommandOfDelCloudCourseQuestionList();
            var deliveryParam = new DelCloudCourseQuestionParams
                                    {
                                        CourseId = id,
                                        QuestionIdList = questionIdList
                                    };
            cmd.DeliveryParam = deliveryParam;
            cmd.NotifyResult += DelCloudCourseQuestionList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void DelCloudCourseQuestionList_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.DelQuestion);
                return;
            }

            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.DelQuestion);
            }
            else
            {
                Upload(UploadPartType.UploadCourseContent);
            }
        }
        #endregion

        #region AddCloudCourseQuestion
        /// <summary>
        /// 上传步骤－添加课件试题关系
        /// </summary>
        /// <param name="guid">课件guid</param>
        /// <param name="questionGuidList">课件试题guid列表</param>
        private void PostAddCloudCourseQuestionCommand(string guid, IList<string> questionGuidList)
        {
            CommandOfAddCloudCourseQuestion cmd = new CommandOfAddCloudCourseQuestion();
            cmd.UriParam = guid;
            cmd.DeliveryParam = questionGuidList;
            cmd.NotifyResult += AddCloudCourseQuestion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void AddCloudCourseQuestion_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.AddCloudCourseQuestion);
                return;
            }

            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.AddCloudCourseQuestion);
            }
            else
            {
                Upload(UploadPartType.PublishClass);
            }
        }
        #endregion

        #region PublishCourseToClassList
        /// <summary>
        /// 上传步骤－发布课件到班级列表
        /// </summary>
        private void PostPublishCourseToClassListCommand()
        {
            if (_sourceType == CourseSourceType.Resource)
            {
                CommandOfAddSchoolCourseToClassList cmd = new CommandOfAddSchoolCourseToClassList();

                AddCourseToClassListParams deliveryParams = new AddCourseToClassListParams
                {
                    AccountId = App.UserConfigInfos().Id,
                    CourseId = _courseId,
                    ClassIdList = _classList
                };

                cmd.DeliveryParam = deliveryParams;
                cmd.NotifyResult += PublishCourseToClassList_NotifyResult;
                BusinessCommandManager.Start(cmd);
            }
            else
            {
                CommandOfAddCloudCourseToClassList cmd = new CommandOfAddCloudCourseToClassList();

                AddCourseToClassListParams deliveryParams = new AddCourseToClassListParams
                {
                    CourseId = _courseId,
                    ClassIdList = _classList
                };

                cmd.DeliveryParam = deliveryParams;
                cmd.NotifyResult += PublishCourseToClassList_NotifyResult;
                BusinessCommandManager.Start(cmd);
            }
        }

        /// <summary>
        /// On success the run goes to Compeleted, which reports Published because the class list is
        /// not empty.
        /// </summary>
        void PublishCourseToClassList_NotifyResult(Command cmd)
        {
            if (_cancel)
            {
                OnUploadCompleted(UploadResultType.Cancel, "上传被取消", UploadPartType.PublishClass);
                return;
            }

            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                OnUploadCompleted(UploadResultType.Failed, cmd.GetErrorMessage(), UploadPartType.PublishClass);
            }
            else
            {
                Upload(UploadPartType.Compeleted);
            }
        }
        #endregion

        /// <summary>
        /// The course being uploaded. Most steps read from it, and the version setters write the
        /// server's versions back into it.
        /// </summary>
        DradarelCourse _dradarelCourse = null;

        /// <summary>
        /// Chooses the starting step in UploadCourse, whether the local course is moved in the
        /// publish step, and which publish command is used.
        /// </summary>
        CourseSourceType _sourceType;

        /// <summary>
        /// Set by CancelUpload and cleared only by UploadCourse. It is read at the start of each
        /// NotifyResult handler.
        /// </summary>
        bool _cancel;
        IList<int> _classList = null;
        /// <summary>
        /// The cloud course id. It comes first from the caller, then from the check reply or the
        /// content step. AddQuestion and publishing send it.
        /// </summary>
        int _courseId;
        /// <summary>
        /// Reply from the course check. The delete step, the version comparisons and the question
        /// queue all read it.
        /// </summary>
        CloudCourseInfoModel _courseInfoModel;
        /// <summary>
        /// Questions still to send. The question steps use the entry at index 0 and remove it once
        /// it is done.
        /// </summary>
        IList<UploadQuestionInfo> _needUploadQuestionInfoList;
        /// <summary>
        /// Upload reply for the course content, used by AddCourseContent.
        /// </summary>
        UploadCourseModel _uploadCourseModel;
        /// <summary>
        /// Upload reply for the extended info, used by AddExtendInfo.
        /// </summary>
        UploadCourseExtInfoModel _courseExtInfoModel;
        /// <summary>
        /// Upload reply for the current question's zip, used by AddQuestion.
        /// </summary>
        UploadCourseModel _uploadQuestionModel;
        /// <summary>
        /// Set by GetQuestionGuidList when a question with no positive id cannot be found. It
        /// triggers the prompt in the GetCourseInfo step.
        /// </summary>
        bool _hasNullQuestion = false;
    }
}
