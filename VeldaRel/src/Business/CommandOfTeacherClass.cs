/*
 * Request commands for the teacher side: class lists and details, course lists inside a class,
 * per-course statistics, question ids and question details, publish counts, and school class
 * lists. Every command follows one pattern: its constructor (directly or through a base) sets Uid,
 * WithoutToken to false and the HTTP method. Uri() builds the path and query from UriParam, or
 * returns a fixed path for POST commands, and HandleResponseContent deserializes the JSON into a
 * typed ClientResult. Most commands pass that result to HandleRequestResult. The list and detail
 * handlers instead set Model, LoadResult and ErrorMessage themselves, after prefixing picture
 * paths with root URLs held in PublicBusiness.RootUrlListModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using VeldaRel.Business.Model;
using VeldaRel.Util.Paged;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using VeldaRel.Bridger;

#region 班级
namespace VeldaRel.Business
{
    /// <summary>
    /// 列表 of 我的班级
    /// </summary>
    public class CommandOfClassListOfMyClassInTeacher : Command
    {
        public CommandOfClassListOfMyClassInTeacher()
        {
            Uid = 10;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        #region Command 成员

        public override string Uri()
        {
            return "api/Teacher/LoadClassList";
        }

        protected override void HandleResponseContent(string json)
        {
            // The raw text is compared with SiteConst.DisconnectedFlag before any parsing. On a
            // match only Disconnected is set, and Model, LoadResult and ErrorMessage keep whatever
            // they already held.
            if (json == SiteConst.DisconnectedFlag)
            {
                Disconnected = true;
            }
            else
            {

                var result = JsonConvert.DeserializeObject<ClientResult<PagedList<ClassListModel>>>(json);
                if (result != null)
                {
                    if (result.Success && result.Result != null)
                    {
                        // picurl is a local string, so appending the size segment below changes
                        // only this copy and not the shared root in PublicBusiness.
                        var picurl = PublicBusiness.RootUrlListModel.ClassThumbnailRootUrl;
                        var items = result.Result.Items;
                        if (!string.IsNullOrWhiteSpace(picurl) && items != null)
                        {
                            // Each non-blank item path becomes root + small-size segment +
                            // relative path; for example, root R, segment S and PicUrl p give R +
                            // S + p. Items with a blank PicUrl stay blank, and nothing is
                            // rewritten when the root is blank or Items is null.
                            picurl += PicSize.GetSizeString(PicSize.SizeType.Small);
                            foreach (var t in items.Where(t => !string.IsNullOrWhiteSpace(t.PicUrl)))
                            {
                                t.PicUrl = picurl + t.PicUrl;
                            }
                        }

                        // Model is assigned before LoadResult is decided, so it holds the page
                        // even when that page turns out to be the last.
                        Model = result.Result;

                        //对于上滑加载情形而言
                        if (result.Result.PageIndex >= 1 && (items == null || items.Count < result.Result.PageSize))
                        {
                            LoadResult = LoadResult.Completed;
                        }
                        else
                        {
                            LoadResult = LoadResult.Successed;
                        }
                    }
                    else
                    {
                        // This branch also covers a reply with Success true but a null Result, and
                        // the server's Message is kept for display in both cases. A null
                        // deserialization result, handled below, leaves ErrorMessage unchanged.
                        LoadResult = LoadResult.Failed;
                        ErrorMessage = result.Message;
                    }
                }
                else
                {
                    LoadResult = LoadResult.Failed;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// 详情 is 详情of 我的班级
    /// </summary>
    public class CommandOfClassDetailsIsDetailsOfMyClassInTeacher : Command
    {
        public CommandOfClassDetailsIsDetailsOfMyClassInTeacher()
        {
            Uid = 11;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            // UriParam must be a ClassDetailOfTeacherParam. Both ids are appended as their plain
            // string forms.
            var param = (ClassDetailOfTeacherParam)UriParam;
            var result = "api/Teacher/GetClassDetail?"
                + "classId=" + param.ClassId
                + "&teacherId=" + param.TeacherId;
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<ClassDetailOfTeacherModel>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }

    /// <summary>
    /// 详情 课件列表 of 我的班级
    /// </summary>
    public class CommandOfLoadClassCourseListOfTeacher : Command
    {
        public CommandOfLoadClassCourseListOfTeacher()
        {
            Uid = 11;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        #region Command 成员

        public override string Uri()
        {
            return "api/Teacher/LoadClassCourseList";            
        }

        public override object PostParam()
        {
            // A fresh ClassCourseOfTeacherParams is built instead of sending DeliveryParam itself,
            // so the forced ordering and encoding below do not alter the caller's object.
            var oldParam = (VeldaRel.Business.Params.ClassCourseOfTeacherParams)DeliveryParam;
            // Paging, class, teacher, time range, grade, subject and course-type values are copied
            // unchanged. Ordering is forced to descending on SiteConst.ModifyTimeOrderBy, and both
            // that field name and KeyWord are URL-encoded before being placed in the body.
            var param = new VeldaRel.Business.Params.ClassCourseOfTeacherParams
            {
                PageIndex = oldParam.PageIndex,
                PageSize = oldParam.PageSize,
                ClassId = oldParam.ClassId,
                TeacherId = oldParam.TeacherId,
                StartTime = oldParam.StartTime,
                EndTime = oldParam.EndTime,

                OrderAsc = false,
                OrderBy = DradarelStringConverter.GetUrlUtf8String(SiteConst.ModifyTimeOrderBy),
                GradeId = oldParam.GradeId,
                SubjectId = oldParam.SubjectId,
                KeyWord = DradarelStringConverter.GetUrlUtf8String(oldParam.KeyWord),
                CourseTypes = oldParam.CourseTypes,
            };
            return param;
        }
        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<PagedList<ClassCourseListOfTeacherModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    // This is the same prefixing as the class list, but it uses the course
                    // thumbnail root with the small size segment.
                    var picurl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                    if (!string.IsNullOrWhiteSpace(picurl))
                    {
                        picurl += PicSize.GetSizeString(PicSize.SizeType.Small);
                        foreach (var t in result.Result.Items)
                        {
                            if (!string.IsNullOrWhiteSpace(t.PicUrl))
                            {
                                t.PicUrl = picurl + t.PicUrl;
                            }
                        }
                    }
                    Model = result.Result;

                    //对于上滑加载情形而言
                    if (result.Result.PageIndex >= 1 && result.Result.Items.Count < result.Result.PageSize)
                    {
                        LoadResult = LoadResult.Completed;
                    }
                    else
                    {
                        LoadResult = LoadResult.Successed;
                    }
                }
                else
                {
                    LoadResult = LoadResult.Failed;
                    ErrorMessage = result.Message;
                }
            }
            else
            {
                LoadResult = LoadResult.Failed;
            }
        }
        #endregion
    }    

    /// <summary>
    /// 更新 详情 课件列表 of 我的班级
    /// </summary>
    public class CommandOfUpdateClassCourseIsWatch : Command
    {
        public CommandOfUpdateClassCourseIsWatch()
        {
            Uid = 11;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (AllowStudentWatchParams)UriParam;
            // The three values enter the query through string.Format, each in its default string
            // form.
            var result = string.Format("api/Teacher/UpdateClassCourseIsWatch?classId={0}&courseId={1}&iswatch={2}",
                param.ClassId, param.CourseId, param.AllowWatch);
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            // The reply is read as the non-generic ClientResult, so no Result payload is typed
            // here.
            var result = JsonConvert.DeserializeObject<ClientResult>(json);
            HandleRequestResult(result);
        }
        #endregion
    }

    /// <summary>
    /// 列表 of 我的班级
    /// </summary>
    public class CommandOfClassMembersOfMyClassInTeacher : Command
    {
        public CommandOfClassMembersOfMyClassInTeacher()
        {
            Uid = 13;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            // UriParam must be a boxed int class id, and unboxing any other value throws.
            var classId = (int)UriParam;
            return "api/Teacher/GetClassStudentList?classId=" + classId;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<List<StudentListModel>>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }
}
#endregion

#region 课件
namespace VeldaRel.Business
{
    /// <summary>
    /// 详情 of 我的班级
    /// </summary>
    public class CommandOfCourseDetailsOfMyClassInTeacher : Command
    {
        public CommandOfCourseDetailsOfMyClassInTeacher()
        {
            Uid = 12;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            // The same ClassCourseDetailsParams shape, a class id plus a course id, drives this
            // detail request and the statistics commands that follow.
            var param = (VeldaRel.Business.Params.ClassCourseDetailsParams)UriParam;
            var result = "api/Teacher/GetClassCourseDetail?"
                + "classId=" + param.ClassId
                + "&courseId=" + param.CourseId;
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<ClassCourseDetailOfTeacherModel>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    var model = result.Result;
                    // SubjectName is not taken from the reply; it is looked up locally from
                    // SubjectId through PublicBusiness.
                    model.SubjectName = PublicBusiness.GetSubjectName(result.Result.SubjectId);
                    var picurl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                    if (!string.IsNullOrWhiteSpace(picurl) && !string.IsNullOrWhiteSpace(model.PicUrl))
                    {
                        // The detail view uses the medium size segment, so path p under root R
                        // with segment M becomes R + M + p. A blank root or a blank PicUrl leaves
                        // PicUrl exactly as received.
                        picurl += PicSize.GetSizeString(PicSize.SizeType.Medium);
                        model.PicUrl = picurl + model.PicUrl;
                    }
                    Model = model;
                    // A single detail has no paging state, so success is always Successed here.
                    LoadResult = LoadResult.Successed;
                }
                else
                {
                    LoadResult = LoadResult.Failed;
                    ErrorMessage = result.Message;
                }
            }
            else
            {
                LoadResult = LoadResult.Failed;
            }
        }
        #endregion
    }

    /// <summary>
    /// 试题数据统计 of 我的班级
    /// </summary>
    public class CommandOfCourseDetailsTestTotalOfMyClassInTeacher : Command
    {
        public CommandOfCourseDetailsTestTotalOfMyClassInTeacher()
        {
            Uid = 12;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (VeldaRel.Business.Params.ClassCourseDetailsParams)UriParam;
            var result = "api/Teacher/GetClassCourseQuestionStatRate?"
                + "classId=" + param.ClassId
                + "&courseId=" + param.CourseId;
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<QuestionTotalRateModel>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }

    /// <summary>
    /// 试题列表 of 我的班级
    /// </summary>
    public class CommandOfCourseDetailsTestQuestionListOfMyClassInTeacher : Command
    {
        public CommandOfCourseDetailsTestQuestionListOfMyClassInTeacher()
        {
            Uid = 12;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        #region Command 成员

        public override string Uri()
        {
            // This is a POST to a fixed path, so the class and course filters travel in the
            // request body rather than in this URL.
            return "api/Teacher/LoadClassCourseQuestionStatList2";
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<PagedList<ClassCourseQuestionStatListModel>>>(json);
            // HandleRequestResult runs first. On a successful reply, the paging check below then
            // overwrites LoadResult with Completed or Successed. On failure, the outcome set by
            // HandleRequestResult stands.
            HandleRequestResult(result);
            if (result != null && result.Success && result.Result != null)
            {
                //对于上滑加载情形而言
                if (result.Result.PageIndex >= 1 && result.Result.Items.Count < result.Result.PageSize)
                {
                    LoadResult = LoadResult.Completed;
                }
                else
                {
                    LoadResult = LoadResult.Successed;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// 每日观看人次列表 of 我的班级
    /// </summary>
    public class CommandOfGetClassCourseWatchListOfMyClassInTeacher : Command
    {
        public CommandOfGetClassCourseWatchListOfMyClassInTeacher()
        {
            Uid = 12;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (VeldaRel.Business.Params.ClassCourseDetailsParams)UriParam;
            var result = "api/Teacher/GetWatchStatiByDateList?"
                + "classId=" + param.ClassId
                + "&courseId=" + param.CourseId;
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            // The reply is a plain list of per-day watch records, not a paged list, so no
            // completion check applies.
            var result = JsonConvert.DeserializeObject<ClientResult<IList<ClassCourseWatchModel>>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }    

    /// <summary>
    /// 每日作答人数列表 of 我的班级
    /// </summary>
    public class CommandOfGetClassCourseAnswerTimeListOfMyClassInTeacher : CommandOfGetClassCourseWatchListOfMyClassInTeacher
    {
        /// <summary>
        /// This command inherits the watch-list command, so the base constructor has already set
        /// these same three values. HandleResponseContent still reads an
        /// IList&lt;ClassCourseWatchModel&gt;, and only the endpoint differs.
        /// </summary>
        public CommandOfGetClassCourseAnswerTimeListOfMyClassInTeacher()
        {
            Uid = 12;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (VeldaRel.Business.Params.ClassCourseDetailsParams)UriParam;
            var result = "api/Teacher/GetAnswerStatiByDateList?"
                + "classId=" + param.ClassId
                + "&courseId=" + param.CourseId;
            return result;
        }
        #endregion
    }

    /// <summary>
    /// 作答时长统计列表 of 我的班级
    /// </summary>
    public class CommandOfGetClassCourseAnswerDurationListOfMyClassInTeacher : Command
    {
        public CommandOfGetClassCourseAnswerDurationListOfMyClassInTeacher()
        {
            Uid = 12;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (VeldaRel.Business.Params.ClassCourseDetailsParams)UriParam;
            var result = "api/Teacher/GetAnswerStatiByDurationList?"
                + "classId=" + param.ClassId
                + "&courseId=" + param.CourseId;
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            // Duration statistics arrive as a single ClassCourseAnswerDurationModel rather than a
            // list.
            var result = JsonConvert.DeserializeObject<ClientResult<ClassCourseAnswerDurationModel>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }  

    /// <summary>
    /// 相似题观看统计列表 of 我的班级
    /// </summary>
    public class CommandOfGetClassCourseWatchCountListOfMyClassInTeacher : Command
    {
        public CommandOfGetClassCourseWatchCountListOfMyClassInTeacher()
        {
            Uid = 12;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (VeldaRel.Business.Params.ClassCourseDetailsParams)UriParam;
            var result = "api/Teacher/GetWatchCountStatiByCountList?"
                + "classId=" + param.ClassId
                + "&courseId=" + param.CourseId;
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            // Watch-count statistics likewise arrive as one ClassCourseWatchCountModel.
            var result = JsonConvert.DeserializeObject<ClientResult<ClassCourseWatchCountModel>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }   

    /// <summary>
    /// 客观题和主观题得分统计列表 of 我的班级
    /// </summary>
    public class CommandOfGetObjectiveStatiByCorrectRateList : Command
    {
        public CommandOfGetObjectiveStatiByCorrectRateList()
        {
            Uid = 12;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (VeldaRel.Business.Params.ClassCourseDetailsParams)UriParam;
            var result = "api/Teacher/GetObjectiveStatiByCorrectRateList?"
                + "classId=" + param.ClassId
                + "&courseId=" + param.CourseId;
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            // The objective and subjective statistics commands share the WatchCountStatiModel list
            // shape and differ only in their endpoint.
            var result = JsonConvert.DeserializeObject<ClientResult<IList<WatchCountStatiModel>>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }
    /// <summary>
    ///  客观题和主观题得分统计列表 of 我的班级
    /// </summary>
    public class CommandOfGetSubjectiveStatiByScoreList : Command
    {
        public CommandOfGetSubjectiveStatiByScoreList()
        {
            Uid = 12;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (VeldaRel.Business.Params.ClassCourseDetailsParams)UriParam;
            var result = "api/Teacher/GetSubjectiveStatiByScoreList?"
                + "classId=" + param.ClassId
                + "&courseId=" + param.CourseId;
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<IList<WatchCountStatiModel>>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }
}
#endregion


#region 试题之列表就地加载
namespace VeldaRel.Business
{
    /// <summary>
    /// 取得该课件的试题ID列表 of 我的班级
    /// </summary>
    public class CommandOfTestDetailsQuestionIdListOfMyClassInTeacher : Command
    {
        public CommandOfTestDetailsQuestionIdListOfMyClassInTeacher()
        {
            Uid = 21;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            // UriParam is a boxed int course id, and the reply is the list of question ids for
            // that course.
            var courseId = (int)UriParam;
            return "api/Question/GetQuestionIdListByCourseId?courseId=" + courseId;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<IList<int>>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }

    /// <summary>
    ///  详情 of 我的班级
    /// </summary>
    public class BaseCommandOfGetQuestionInfo : Command
    {
        /// <summary>
        /// Uid comes from the CmdType value each subclass passes in, so one request and handler
        /// serves several callers that differ only in that identifier.
        /// </summary>
        public BaseCommandOfGetQuestionInfo(CmdType type)
        {
            Uid = (int)type;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            // The id goes in as a path segment rather than a query value, so UriParam must be a
            // boxed int.
            return "api/Question/GetQuestionById/" + (int)UriParam;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<QuestionDetailModel>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    var model = result.Result;
                    // Question pictures get the question root prepended directly, with no size
                    // segment: root R and path p give R + p.
                    var picurl = PublicBusiness.RootUrlListModel.QuestionThumbnailRootUrl;
                    if (!string.IsNullOrWhiteSpace(picurl) && !string.IsNullOrWhiteSpace(model.PicUrl))
                    {
                        model.PicUrl = picurl + model.PicUrl;
                    }
                    // 选项列表转换
                    var json4Options = model.OptionContent;
                    // Options is rebuilt from the OptionContent text through ContentDecoder before
                    // Model is published, so consumers receive the decoded option list.
                    model.Options = ContentDecoder.StringToOptionList(json4Options);
                    Model = model;
                    LoadResult = LoadResult.Successed;
                }
                else
                {
                    LoadResult = LoadResult.Failed;
                    ErrorMessage = result.Message;
                }
            }
            else
            {
                LoadResult = LoadResult.Failed;
            }
        }
        #endregion
    }

    /// <summary>
    ///  详情 of 我的班级
    /// </summary>
    public class BaseCommandOfGetQuestionByGuid : BaseCommandOfGetQuestionInfo
    {
        /// <summary>
        /// Despite its name, this command keeps the base Uri unchanged, so UriParam is still an int
        /// id placed into GetQuestionById. Only the CmdType passed to the base differs.
        /// </summary>
        public BaseCommandOfGetQuestionByGuid()
            :base(CmdType.GetQuestionInfo)
        {
        }
    }
    
    /// <summary>
    /// 批阅试题列表 of 我的班级
    /// </summary>
    public class CommandOfTestDetailsQuestionInfosOfMyClassInTeacher : BaseCommandOfGetQuestionInfo
    {
        /// <summary>
        /// The request and response handling are identical to the base; only the Uid taken from
        /// CmdType.TestDetailsOfMyClassInTeacher differs.
        /// </summary>
        public CommandOfTestDetailsQuestionInfosOfMyClassInTeacher()
            : base(CmdType.TestDetailsOfMyClassInTeacher)
        {
        }
    }

    /// <summary>
    /// 批阅试题之统计列表 of 我的班级
    /// </summary>
    public class CommandOfTestDetailsAnswerTotalOfMyClassInTeacher : Command
    {
        public CommandOfTestDetailsAnswerTotalOfMyClassInTeacher()
        {
            Uid = 21;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (VeldaRel.Business.Params.ClassCourseQuestionStatDetailParam)UriParam;
            // The three ids narrow the statistics to one question within one course in one class.
            var result = "api/Teacher/GetQuestionStatDetailList2?"
                             + "classId=" + param.ClassId
                             + "&courseId=" + param.CourseId
                             + "&questionId=" + param.QuestionId;
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<IList<ClassCourseQuestionStatDetailModel>>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }
}
#endregion

namespace VeldaRel.Business
{    
    /// <summary>
    /// when 教师 获取发布课件的发布数量列表
    /// </summary>
    public class CommandOfGetCoursePublishCountOfTeacher : Command
    {
        public CommandOfGetCoursePublishCountOfTeacher()
        {
            Uid = 17;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        #region Command 成员

        public override string Uri()
        {
            // This is a POST to a fixed path, so the courses to count travel in the request body.
            return "api/Teacher/GetLocalCoursePublishCountList";
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<IList<CoursePublishInfoModel>>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }

    /// <summary>
    /// 已发布and未发布课件ByGuid of 教师
    /// </summary>
    public class CommandOfGetCoursePublishCountByGuid : Command
    {
        public CommandOfGetCoursePublishCountByGuid()
        {
            Uid = 17;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        #region Command 成员

        public override string Uri()
        {
            return "api/Teacher/GetLocalCoursePublishCountListByGuid";
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<IList<CoursePublishCountInfoModel>>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }

    /// <summary>
    /// 未发布课件ByGuid of 教师
    /// </summary>
    public class CommandOfGetLocalCourseNoPublishCountListByGuid : CommandOfGetCoursePublishCountByGuid
    {
        /// <summary>
        /// Only the endpoint changes. The empty constructor below relies on the base constructor
        /// for Uid 17, token use and POST, and reading the reply as a CoursePublishCountInfoModel
        /// list is inherited.
        /// </summary>
        public override string Uri()
        {
            return "api/Teacher/GetLocalCourseNoPublishCountListByGuid";
        }

        public CommandOfGetLocalCourseNoPublishCountListByGuid()
      {
      }
    }

    /// <summary>
    /// 教师发布课件中已选择的班级列表
    /// </summary>
    public class CommandOfGetLocalCoursePublishClassList : Command
    {
        public CommandOfGetLocalCoursePublishClassList()
        {
            Uid = 16;
            WithoutToken = false;
            Type = RequestType.Post;
        }

        #region Command 成员

        public override string Uri()
        {
            return "api/Teacher/GetCourseClassList";
        }

        protected override void HandleResponseContent(string json)
        {
            // The selected classes come back as the same ClassListModel type used by the paged
            // class list, but here as a plain list with no picture prefixing.
            var result = JsonConvert.DeserializeObject<ClientResult<IList<ClassListModel>>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }

    /// <summary>
    /// 教师发布课件中公告中已发布的班级列表
    /// </summary>
    public class CommandOfGetNoticeClassListByGuid : Command
    {
        public CommandOfGetNoticeClassListByGuid()
        {
            Uid = 77;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (GetNoticeClassListParams)UriParam;
            // Guid is URL-encoded, while TeacherId goes in as its plain string form.
            return "api/Teacher/GetNoticeClassListByGuid?teacherId=" + param.TeacherId + "&guid=" + DradarelStringConverter.GetUrlUtf8String(param.Guid);
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<IList<NoticeClassListModel>>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }
}

#region 试题之列表就地加载
namespace VeldaRel.Business
{
    /// <summary>
    /// 详情 of 我的课件
    /// </summary>
    public class CommandOfTestDetailsOfMyCourseInTeacher : BaseCommandOfGetQuestionInfo
    {
        /// <summary>
        /// This reuses the question-by-id request and handler, with the Uid taken from
        /// CmdType.TestDetailsOfMyCourseInTeacher.
        /// </summary>
        public CommandOfTestDetailsOfMyCourseInTeacher()
            : base(CmdType.TestDetailsOfMyCourseInTeacher)
        {
        }
    }
}
#endregion

#region 获取学校班级列表
namespace VeldaRel.Business
{
    /// <summary>
    /// 学校班级列表
    /// </summary>
    public class CommandOfSchoolClassListInTeacher : Command
    {
        public CommandOfSchoolClassListInTeacher()
        {
            Uid = 29;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (SchoolClassListParam)UriParam;
            // StageId is sent under the query name schoolstageid. The five values are placed by
            // position, so reordering the format arguments changes which value each query name
            // receives.
            var result =
                string.Format("api/Teacher/GetSchoolClassListByTeacherId2?teacherId={0}&courseId={1}&schoolid={2}&schoolstageid={3}&gradeid={4}",
                    param.TeacherId, param.CourseId, param.SchoolId, param.StageId, param.GradeId);
            return result;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<IList<PublishClassListModel>>>(json);
            HandleRequestResult(result);
        }
        #endregion
    }

    /// <summary>
    /// 学校班级列表
    /// </summary>
    public class CommandOfSchoolClassListByGuidInTeacher : CommandOfSchoolClassListInTeacher
    {
        /// <summary>
        /// The base constructor has already set these same values before this body repeats them,
        /// and reading the reply as a PublishClassListModel list is inherited.
        /// </summary>
        public CommandOfSchoolClassListByGuidInTeacher()
        {
            Uid = 29;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        #region Command 成员

        public override string Uri()
        {
            var param = (SchoolClassListParam)UriParam;
            // The query matches the base except that Guid replaces CourseId in the second position
            // and the path is GetSchoolClassListByGuid2.
            var result =
                string.Format("api/Teacher/GetSchoolClassListByGuid2?teacherId={0}&guid={1}&schoolid={2}&schoolstageid={3}&gradeid={4}",
                    param.TeacherId, param.Guid, param.SchoolId, param.StageId, param.GradeId);
            return result;
        }
        #endregion
    }
}
#endregion
