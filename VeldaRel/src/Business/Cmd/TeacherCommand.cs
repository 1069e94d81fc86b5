/*
 * Defines the client's request commands for the teacher, cloud course and question, learn plan,
 * notation and activity endpoints of the server API. Each command sets its Uid, WithoutToken flag
 * and HTTP verb in its constructor, and returns a relative path from Uri(). GET commands cast
 * UriParam to a typed value and build the query string from it. Several POST commands override
 * PostParam to return a fresh copy of DeliveryParam with its text fields run through
 * GetUrlUtf8String. Replies go through the inherited HandleResponseContent; a few commands then
 * rewrite URLs or classify paging. Upload commands replace Handle, call a WebServer upload method
 * synchronously and report through the same LoadResult, Disconnected and ErrorMessage state.
 */
using VeldaRel.Business.Http;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Const;
using VeldaRel.Common.Helper;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;
using System;
using System.Collections.Generic;
using System.Linq;
namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// Fetches one school course's detail by GET, then turns the model's relative picture and
    /// extension file names into full URLs using the roots held in PublicBusiness.RootUrlListModel.
    /// </summary>
    public class CommandOfGetResourceCourseDetail : Command<ClientResult<SchoolCourseDetailModel>>
    {
        public CommandOfGetResourceCourseDetail()
        {
            // CommandOfGetPlanDesignDetail also uses 58, and other Uid values repeat further down,
            // so a Uid alone does not identify one command class.
            this.Uid = 58;
            // WithoutToken is false in every command in this file.
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // This is a direct cast, so UriParam must be a CourseDetailParams or an
            // InvalidCastException is thrown. A null passes the cast, but then Info.CourseId
            // throws.
            CourseDetailParams Info = (CourseDetailParams)this.UriParam;
            // TeacherId goes out under the accountId key, and each value is concatenated in its
            // default string form; CourseId 12 and TeacherId 5 give
            // "api/Teacher/GetSchoolCourseDetail?courseId=12&accountId=5".
            return "api/Teacher/GetSchoolCourseDetail" + "?courseId=" + Info.CourseId + "&accountId=" + Info.TeacherId;
        }

        protected override void HandleResponseContent(string json)
        {
            // The base call runs first, so the checks and edits below see the LoadResult and Model
            // it leaves; a failed reply skips all URL rewriting.
            base.HandleResponseContent(json);
            if (this.LoadResult != VeldaRel.Business.Enum.LoadResult.Failed)
            {
                // If Model is not a SchoolCourseDetailModel, the as-cast yields null and the next
                // property access throws.
                var Model = this.Model as SchoolCourseDetailModel;
                var thumbRootUrl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl;
                // With a blank thumbnail root, PicUrl keeps its relative value instead of gaining
                // a partial prefix.
                if (!string.IsNullOrWhiteSpace(thumbRootUrl))
                {
                    // The += builds a new local string, so the shared root in RootUrlListModel
                    // stays unchanged; the final URL is root, then the Medium size string, then
                    // the server's PicUrl.
                    thumbRootUrl += PicSize.GetSizeString(PicSize.SizeType.Medium);
                    Model.PicUrl = thumbRootUrl + Model.PicUrl;
                }
                // The prefix is added only when a file name exists, so an empty name stays empty
                // instead of becoming the bare extension root.
                if (!string.IsNullOrWhiteSpace(Model.FileName))
                {
                    Model.FileName = PublicBusiness.RootUrlListModel.CourseExtendFileUrl + Model.FileName;
                }
                // Any non-failed state left by the base is replaced by Successed, so this command
                // never reports More.
                this.LoadResult = VeldaRel.Business.Enum.LoadResult.Successed;
            }
        }
    }

    /// <summary>
    /// Fetches a learn plan or design detail by GET. The reply is parsed only by the inherited
    /// handling.
    /// </summary>
    public class CommandOfGetPlanDesignDetail : Command<ClientResult<PlanDesignDetailModel>>
    {
        public CommandOfGetPlanDesignDetail()
        {
            this.Uid = 58;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            PlanDesignDetailParams Para = (PlanDesignDetailParams)this.UriParam;
            // PlanDesignDetailParams supplies all three keys; LearnPlanId 4, Type 1 and TeacherId
            // 9 give "...?learnplanId=4&type=1&teacherId=9".
            return "api/Teacher/GetSchoolLearnPlanDetail" + "?learnplanId=" + Para.LearnPlanId + "&type=" + Para.Type + "&teacherId=" + Para.TeacherId;
        }
    }

    /// <summary>
    /// Posts cloud course content metadata. The next two commands inherit from it, reuse its result
    /// type and replace both its Uri and its PostParam.
    /// </summary>
    public class CommandOfAddCloudCourseContent : Command<ClientResult<CloudCourseIdAndVersionModel>>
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
            // DeliveryParam must be a CloudCourseContentParams; for any other type the as-cast
            // gives null and Para.Duration throws.
            CloudCourseContentParams Para = this.DeliveryParam as CloudCourseContentParams;
            // The string fields go through GetUrlUtf8String, while Duration, Type and TeacherId
            // are copied unchanged.
            CloudCourseContentParams cloudCourseContentParams = new CloudCourseContentParams()
            {
                Duration = Para.Duration,
                Guid = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Guid),
                ThumbFileName = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.ThumbFileName),
                StreamFileName = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.StreamFileName),
                FileName = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.FileName),
                Type = Para.Type,
                TeacherId = Para.TeacherId,
            };

            // Returning a new instance leaves the caller's DeliveryParam holding its unconverted
            // strings.
            return cloudCourseContentParams;
        }
    }

    /// <summary>
    /// The base constructor runs first, so the parent's Uid of 60 is set and then overwritten with
    /// 61; none of the parent's request building is used, because Uri and PostParam are both
    /// overridden.
    /// </summary>
    public class CommandOfAddCloudCourseInfo : CommandOfAddCloudCourseContent
    {
        public CommandOfAddCloudCourseInfo()
        {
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
            // Here DeliveryParam must be a CloudCourseInfoParams, not the parent's
            // CloudCourseContentParams; a mismatch gives null and the first member access throws.
            CloudCourseInfoParams Para = this.DeliveryParam as CloudCourseInfoParams;
            // Name, Guid and Tag are converted, and the numeric ids are copied as they are.
            CloudCourseInfoParams cloudCourseContentParams = new CloudCourseInfoParams()
            {
                Name = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Name),
                SubjectId = Para.SubjectId,
                Guid = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Guid),
                TeacherId = Para.TeacherId,
                SchoolStageId = Para.SchoolStageId,
                GradeId = Para.GradeId,
                Tag = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Tag),

            };

            return cloudCourseContentParams;
        }
    }

    /// <summary>
    /// Posts a course's extension file record, with the same inheritance pattern as
    /// CommandOfAddCloudCourseInfo; the parent's Uid of 60 is replaced by 62.
    /// </summary>
    public class CommandOfAddCloudCourseExtendInfo : CommandOfAddCloudCourseContent
    {
        public CommandOfAddCloudCourseExtendInfo()
        {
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
            // DeliveryParam must be a CloudCourseExtendInfoParams, or the null result of the
            // as-cast throws below.
            CloudCourseExtendInfoParams Para = this.DeliveryParam as CloudCourseExtendInfoParams;
            // All three identifier strings are converted; ExtendNum is copied unchanged.
            CloudCourseExtendInfoParams cloudCourseContentParams = new CloudCourseExtendInfoParams()
            {
                Guid = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Guid),
                ExtendFileName = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.ExtendFileName),
                ExtendGuid = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.ExtendGuid),
                ExtendNum = Para.ExtendNum,
            };

            return cloudCourseContentParams;
        }
    }

    /// <summary>
    /// Uploads a question file by overriding Handle, so WebServer's UploadQuestion call takes the
    /// place of the inherited request path; the parsed reply is an UploadCourseModel.
    /// </summary>
    public class CommandOfUploadQuestion : Command<ClientResult<UploadCourseModel>>
    {
        public CommandOfUploadQuestion()
        {
            this.Uid = 39;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/FileUpload/UploadCloudQuestion";
        }

        public override void Handle()
        {
            // The Uri value is used only in the begin and end log lines; the upload target is
            // chosen inside WebServer.UploadQuestion.
            var Url = Uri();
            LogHelper.Write(String.Format("{0} begin", Url));
            try
            {
                // DeliveryParam is passed as a string through an as-cast. Reading .Result blocks
                // this thread until the upload task finishes, and a fault in the task surfaces
                // here as an AggregateException that the catch below receives.
                var json = WebServer.Instance().UploadQuestion(this.DeliveryParam as string).Result;
                // When the reply equals the disconnection flag, it is not parsed and LoadResult is
                // left untouched; only Disconnected records the outcome.
                if (json == SiteConst.DisconnectedFlag)
                {
                    this.Disconnected = true;
                    // The early return still runs the finally block, so the end line is logged.
                    return;
                }
                else
                    this.HandleResponseContent(json);
            }
            catch (Exception ex)
            {
                // Failures go to the inherited HandleException. CommandOfUploadNotationFile
                // records them itself instead.
                this.HandleException(ex);
            }
            finally
            {
                // This runs on success, on disconnection and on exception alike, so every begin
                // line gets a matching end line.
                LogHelper.Write(String.Format("{0} end", Url));
            }
        }
    }

    /// <summary>
    /// Posts a cloud question's full record, including its answer data, and gets back an id and
    /// version model.
    /// </summary>
    public class CommandOfAddCloudQuestion : Command<ClientResult<CloudQuestionIdAndVersionModel>>
    {
        public CommandOfAddCloudQuestion()
        {
            this.Uid = 63;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/AddCloudQuestion";
        }

        public override object PostParam()
        {
            // DeliveryParam must be a CloudQuestionParams, or the null from the as-cast throws on
            // Para.CourseId.
            CloudQuestionParams Para = this.DeliveryParam as CloudQuestionParams;
            // Only Guid, FileName and Name are converted; RightAnswer and RightListenListStr go
            // out exactly as the caller set them.
            CloudQuestionParams cloudQuestionParams = new CloudQuestionParams()
            {
                CourseId = Para.CourseId,
                RightAnswer = Para.RightAnswer,
                QuestionType = Para.QuestionType,
                TeacherId = Para.TeacherId,
                Guid = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Guid),
                FileName = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.FileName),
                SchoolStageId = Para.SchoolStageId,
                GradeId = Para.GradeId,
                SubjectId = Para.SubjectId,
                Name = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Name),
                RightListenListStr = Para.RightListenListStr,
            };

            return cloudQuestionParams;
        }
    }

    /// <summary>
    /// Posts only a question's descriptive fields, sharing Uid 63 and the result type with
    /// CommandOfAddCloudQuestion.
    /// </summary>
    public class CommandOfAddCloudQuestionInfo : Command<ClientResult<CloudQuestionIdAndVersionModel>>
    {
        public CommandOfAddCloudQuestionInfo()
        {
            this.Uid = 63;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/AddCloudQuestionInfo";
        }

        public override object PostParam()
        {
            // DeliveryParam must be a CloudQuestionInfoParams, or the null result throws below.
            CloudQuestionInfoParams Para = this.DeliveryParam as CloudQuestionInfoParams;
            CloudQuestionInfoParams cloudQuestionParams = new CloudQuestionInfoParams()
            {
                Guid = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Guid),
                TeacherId = Para.TeacherId,
                SchoolStageId = Para.SchoolStageId,
                GradeId = Para.GradeId,
                SubjectId = Para.SubjectId,
                Name = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Name),
            };

            return cloudQuestionParams;
        }
    }

    /// <summary>
    /// Lists the cloud questions of one course by GET.
    /// </summary>
    public class CommandOfGetCloudQuestionList : Command<ClientResult<IList<CloudQuestionModel>>>
    {
        public CommandOfGetCloudQuestionList()
        {
            this.Uid = 68;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // Unboxing requires UriParam to hold exactly an Int32; a boxed long, another type or
            // null throws. A value of 7 gives "...?courseId=7".
            var courseId = (Int32)this.UriParam;
            return "api/Cloud/GetCloudQuestionByTeacher" + "?courseId=" + courseId ;
        }
    }

    /// <summary>
    /// This POST has no PostParam override, so its body comes from the inherited PostParam and
    /// whatever DeliveryParam the caller set.
    /// </summary>
    public class CommandOfGetCloudCoursePublishClassList : Command<ClientResult<IList<ClassListModel>>>
    {
        public CommandOfGetCloudCoursePublishClassList()
        {
            this.Uid = 69;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/GetCloudCourseClassList";
        }
    }

    /// <summary>
    /// Like the class above, this relies on the inherited PostParam for its body.
    /// </summary>
    public class CommandOfGetCloudCourseInfo : Command<ClientResult<CloudCourseInfoModel>>
    {
        public CommandOfGetCloudCourseInfo()
        {
            this.Uid = 71;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/GetCloudCourseInfoByGuid3";
        }
    }

    /// <summary>
    /// Posts to a path whose course guid travels in the query string rather than in a converted
    /// body field.
    /// </summary>
    public class CommandOfAddCloudCourseQuestion : Command<ClientResult>
    {
        public CommandOfAddCloudCourseQuestion()
        {
            this.Uid = 71;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            // UriParam must be a string or null; any other type throws InvalidCastException.
            var courseGuid = (String)this.UriParam;
            // String.Format renders a null guid as an empty string, giving "...?courseGuid=" with
            // no value; a guid "g1" gives "...?courseGuid=g1".
            String Url = String.Format("api/Cloud/AddCloudCourseQuestion?courseGuid={0}", courseGuid);
            return Url;
        }
    }

    /// <summary>
    /// Deletes a list of cloud course questions, using the inherited PostParam for the body.
    /// </summary>
    public class CommandOfDelCloudCourseQuestionList : Command<ClientResult>
    {
        public CommandOfDelCloudCourseQuestionList()
        {
            this.Uid = 72;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/DelCloudCourseQuestionList";
        }
    }

    public class CommandOfGetCloudCourseDownloadInfo : Command<ClientResult<SchoolCourseDownloadModel>>
    {
        public CommandOfGetCloudCourseDownloadInfo()
        {
            this.Uid = 73;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a boxed int; a value of 30 gives
            // "api/Cloud/GetCloudCourseDownload?courseId=30".
            int courseId = (int)this.UriParam;
            return "api/Cloud/GetCloudCourseDownload?courseId=" + courseId;
        }
    }

    /// <summary>
    /// Looks up a cloud question's version info by POST, with the body supplied through the
    /// inherited PostParam.
    /// </summary>
    public class CommandOfGetCloudQuestionInfoByGuid : Command<ClientResult<QuestionVersionInfoModel>>
    {
        public CommandOfGetCloudQuestionInfoByGuid()
        {
            this.Uid = 15;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/GetCloudQuestionInfoByGuid";
        }
    }

    public class CommandOfGetSchoolCourseDownloadInfo : Command<ClientResult<CloudCourseDownloadModel>>
    {
        public CommandOfGetSchoolCourseDownloadInfo()
        {
            this.Uid = 73;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // This is a direct cast, so a UriParam of the wrong type throws here.
            SchoolCourseDownloadParams param = (SchoolCourseDownloadParams)this.UriParam;
            // As in the course detail request, TeacherId is sent under accountId; CourseId 3 and
            // TeacherId 8 give "...?courseId=3&accountId=8".
            return "api/Teacher/GetSchoolCourseDownload?courseId=" + param.CourseId + "&accountId=" + param.TeacherId;
        }
    }

    public class CommandOfGetPlanDesignDownloadInfo : Command<ClientResult<PlanDesignDownloadInfoModel>>
    {
        public CommandOfGetPlanDesignDownloadInfo()
        {
            this.Uid = 93;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            PlanDesignDownloadInfoParams param = (PlanDesignDownloadInfoParams)this.UriParam;
            // Unlike the detail request, no teacher id is sent; LearnPlanId 4 and Type 2 give
            // "...?learnplanId=4&type=2".
            return "api/Teacher/GetSchoolLearnPlanDownload?learnplanId=" + param.LearnPlanId + "&type=" + param.Type;
        }
    }

    /// <summary>
    /// Records a learn plan download by POST, and the reply carries an int.
    /// </summary>
    public class CommandOfAddLearnPlanDownloadRecord : Command<ClientResult<int>>
    {
        public CommandOfAddLearnPlanDownloadRecord()
        {
            this.Uid = 93;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/AddLearnPlanDownRecord";
        }
    }

    /// <summary>
    /// Creates or updates a teacher's notation and score for one student's answer.
    /// </summary>
    public class CommandOfAddOrUpdateTeacherNotation : Command<ClientResult<NotationScoreBackModel>>
    {
        public CommandOfAddOrUpdateTeacherNotation()
        {
            this.Uid = 80;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/AddOrUpdateTeacherNotationScore";
        }

        public override object PostParam()
        {
            // DeliveryParam must be a NotationParams, or the null from the as-cast throws on
            // Para.NotationType.
            NotationParams Para = this.DeliveryParam as NotationParams;
            // Only NotationUrl and NotationGuid are converted; Score and all ids are copied
            // unchanged.
            NotationParams cloudQuestionParams = new NotationParams()
            {
                NotationType = Para.NotationType,
                ClassId = Para.ClassId,
                CourseId = Para.CourseId,
                QuestionId = Para.QuestionId,
                StudentId = Para.StudentId,
                TeacherId = Para.TeacherId,
                Score = Para.Score,
                NotationUrl = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.NotationUrl),
                NotationGuid = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.NotationGuid),
            };

            return cloudQuestionParams;
        }
    }

    /// <summary>
    /// Although the verb is POST, the class, course and question ids travel in the query string
    /// built by Uri.
    /// </summary>
    public class CommandOfGetNotationScoreInTeacher : Command<ClientResult<IList<NotationModel>>>
    {
        public CommandOfGetNotationScoreInTeacher()
        {
            this.Uid = 80;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            // UriParam must be a GetTeacherNotationParams; ClassId 1, CourseId 2 and QuestionId 3
            // give "...?classId=1&courseId=2&questionId=3".
            GetTeacherNotationParams Para = (GetTeacherNotationParams)this.UriParam;
            string str2 = "api/Teacher/GetNotationScoreInTeacher" + "?classId=" + Para.ClassId + "&courseId=" + Para.CourseId + "&questionId=" + Para.QuestionId;
            return str2;
        }
    }

    /// <summary>
    /// Inherits the teacher query's result type; the base constructor runs first, and these
    /// assignments repeat the same three values. Only Uri differs, pointing at the Student
    /// endpoint.
    /// </summary>
    public class CommandOfGetNotationScoreInStudent : CommandOfGetNotationScoreInTeacher
    {
        public CommandOfGetNotationScoreInStudent()
        {
            this.Uid = 80;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            // Here UriParam must be a GetNotationInStudentParams, not the parent's type; a
            // mismatch throws InvalidCastException.
            GetNotationInStudentParams Para = (GetNotationInStudentParams)this.UriParam;
            string str2 = "api/Student/GetNotationScoreInStudent" + "?classId=" + Para.ClassId + "&courseId=" + Para.CourseId + "&studentId=" + Para.StudentId;
            return str2;
        }
    }

    /// <summary>
    /// Uploads a notation file through WebServer.UploadNotationFile. The flow matches
    /// CommandOfUploadQuestion except for how exceptions are recorded.
    /// </summary>
    public class CommandOfUploadNotationFile : Command<ClientResult<UploadCourseModel>>
    {
        public CommandOfUploadNotationFile()
        {
            this.Uid = 80;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/FileUpload/UploadNotation";
        }

        public override void Handle()
        {
            var Url = Uri();
            LogHelper.Write(String.Format("{0} begin", Url));
            try
            {
                // As in the other uploads, .Result blocks until the task completes, and
                // DeliveryParam is passed as a string.
                var json = WebServer.Instance().UploadNotationFile(this.DeliveryParam as string).Result;
                if (json == SiteConst.DisconnectedFlag)
                {
                    this.Disconnected = true;
                    return;
                }
                else
                    this.HandleResponseContent(json);
            }
            catch (Exception ex)
            {
                // Instead of calling HandleException, this path records the failure itself: it
                // sets LoadResult to Failed, takes the message from ExceptionHelper and logs the
                // exception.
                this.LoadResult = VeldaRel.Business.Enum.LoadResult.Failed;
                var result = ExceptionHelper.GetErrorMessage(ex);
                this.ErrorMessage = result;
                LogHelper.WriteException(ex);
            }
            finally
            {
                LogHelper.Write(String.Format("{0} end", Url));
            }
        }
    }

    /// <summary>
    /// Asks by GET whether a learn plan or design file has already been uploaded.
    /// </summary>
    public class CommandOfCheckPlanDesignFile : Command<ClientResult<CheckPlanDesignModel>>
    {
        public CommandOfCheckPlanDesignFile()
        {
            this.Uid = 87;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            PlanDesignParams md5 = (PlanDesignParams)this.UriParam;
            // The Md5 value is sent under the guid key; Md5 "abc" and Type 1 give
            // "...?guid=abc&type=1".
            return "api/Teacher/IsLearnUpload" + "?guid=" + md5.Md5 + "&type=" + md5.Type;
        }
    }

    /// <summary>
    /// Registers an uploaded learn plan or teaching design, and the reply is a bool.
    /// </summary>
    public class CommandOfAddPlanDesignInfo : Command<ClientResult<bool>>
    {
        public CommandOfAddPlanDesignInfo()
        {
            this.Uid = 87;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Teacher/AddSchoolLearnPlan";
        }

        public override object PostParam()
        {
            // This direct cast throws InvalidCastException for a wrong type, where the as-casts
            // elsewhere only fail later on a null.
            AddPlanDesignInfoParams Para = (AddPlanDesignInfoParams)this.DeliveryParam;
            // Guid, FileName, Name and SourceFileName are converted; FileSize, the ids and
            // LearnOrTeachType are copied unchanged.
            AddPlanDesignInfoParams planDesignInfoParam = new AddPlanDesignInfoParams()
            {
                AccountId = Para.AccountId,
                Guid = VeldaRel.Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Guid),
                FileName = VeldaRel.Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.FileName),
                Name = VeldaRel.Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Name),
                FileSize = Para.FileSize,
                SourceFileName = VeldaRel.Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.SourceFileName),
                SchoolStageId = Para.SchoolStageId,
                GradeId = Para.GradeId,
                SubjectId = Para.SubjectId,
                LearnOrTeachType = Para.LearnOrTeachType,
            };

            return planDesignInfoParam;
        }
    }

    /// <summary>
    /// Uploads a learn plan file through WebServer.UploadPlanFile, following the same Handle
    /// pattern as CommandOfUploadQuestion.
    /// </summary>
    public class CommandOfUploadPlanFile : Command<ClientResult<UploadCourseModel>>
    {
        public CommandOfUploadPlanFile()
        {
            this.Uid = 87;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/FileUpload/UploadLearnPlan";
        }

        public override void Handle()
        {
            var Url = Uri();
            LogHelper.Write(String.Format("{0} begin", Url));
            try
            {
                // The call blocks on .Result, and a disconnection flag reply skips parsing and
                // leaves LoadResult unchanged.
                var json = WebServer.Instance().UploadPlanFile(this.DeliveryParam as string).Result;
                if (json == SiteConst.DisconnectedFlag)
                {
                    this.Disconnected = true;
                    return;
                }
                else
                    this.HandleResponseContent(json);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
            finally
            {
                LogHelper.Write(String.Format("{0} end", Url));
            }
        }
    }

    /// <summary>
    /// Uploads a teaching design file through WebServer.UploadDesignFile, with the same blocking,
    /// disconnection and logging behaviour as the other uploads.
    /// </summary>
    public class CommandOfUploadDesignFile : Command<ClientResult<UploadCourseModel>>
    {
        public CommandOfUploadDesignFile()
        {
            this.Uid = 87;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/FileUpload/UploadTeachDesign";
        }

        public override void Handle()
        {
            var Url = Uri();
            LogHelper.Write(String.Format("{0} begin", Url));
            try
            {
                var json = WebServer.Instance().UploadDesignFile(this.DeliveryParam as string).Result;
                if (json == SiteConst.DisconnectedFlag)
                {
                    this.Disconnected = true;
                    return;
                }
                else
                    this.HandleResponseContent(json);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
            finally
            {
                LogHelper.Write(String.Format("{0} end", Url));
            }
        }
    }

    /// <summary>
    /// Loads one page of the teacher's cloud questions, filtered by keyword, stage, grade, subject
    /// and question type.
    /// </summary>
    public class CommandOfLoadCloudQuestionList : Command<ClientResult<PagedList<CloudQuestionListItemModel>>>
    {
        public CommandOfLoadCloudQuestionList()
        {
            this.Uid = 97;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/LoadCloudQuestionList";
        }

        public override object PostParam()
        {
            // DeliveryParam must be a CloudQuestionListParams, or the null from the as-cast throws
            // on Para.PageIndex.
            CloudQuestionListParams Para = this.DeliveryParam as CloudQuestionListParams;
            // Only KeyWord is converted; the paging values and filter ids are copied unchanged.
            CloudQuestionListParams param = new CloudQuestionListParams()
            {
                PageIndex = Para.PageIndex,
                PageSize = Para.PageSize,
                TeacherId = Para.TeacherId,
                KeyWord = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.KeyWord),
                SchoolStageId = Para.SchoolStageId,
                GradeId = Para.GradeId,
                SubjectId = Para.SubjectId,
                QuestionType = Para.QuestionType,
            };
            return param;
        }

        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (this.LoadResult != VeldaRel.Business.Enum.LoadResult.Failed)
            {
                var Model = this.Model as PagedList<CloudQuestionListItemModel>;
                // A page counts as the last one only when PageIndex is at least 1 and holds fewer
                // items than PageSize. With PageSize 20 on page 1, 7 items give Successed, while
                // 20 items give More even if no further rows exist. A PageIndex of 0 always gives
                // More.
                if ((Model.PageIndex >= 1) && (Model.Items.Count < Model.PageSize))
                    this.LoadResult = VeldaRel.Business.Enum.LoadResult.Successed;
                else
                    this.LoadResult = VeldaRel.Business.Enum.LoadResult.More;
            }
        }
    }

    /// <summary>
    /// Deletes a list of cloud questions, with the body supplied through the inherited PostParam.
    /// </summary>
    public class CommandOfDeleteCloudQuestionList : Command<ClientResult<bool>>
    {
        public CommandOfDeleteCloudQuestionList()
        {
            this.Uid = 97;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/DeleteCloudQuestionList";
        }
    }

    /// <summary>
    /// Uploads a subjective answer package through WebServer.UploadAnswerFile, using the shared
    /// upload Handle pattern.
    /// </summary>
    public class CommandOfUploadAnswerpackage : Command<ClientResult<UploadCourseModel>>
    {
        public CommandOfUploadAnswerpackage()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/FileUpload/UploadSubjectiveQuestion";
        }

        public override void Handle()
        {
            var Url = Uri();
            LogHelper.Write(String.Format("{0} begin", Url));
            try
            {
                // DeliveryParam is passed as a string, and .Result blocks until the upload
                // finishes or faults.
                var json = WebServer.Instance().UploadAnswerFile(this.DeliveryParam as string).Result;
                if (json == SiteConst.DisconnectedFlag)
                {
                    this.Disconnected = true;
                    return;
                }
                else
                    this.HandleResponseContent(json);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
            finally
            {
                LogHelper.Write(String.Format("{0} end", Url));
            }
        }
    }


    /// <summary>
    /// Uploads a class activity file through WebServer.UploadActivityFile, using the shared upload
    /// Handle pattern.
    /// </summary>
    public class CommandOfUploadActivityFile : Command<ClientResult<UploadCourseModel>>
    {
        public CommandOfUploadActivityFile()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/FileUpload/UploadClassActivity";
        }

        public override void Handle()
        {
            var Url = Uri();
            LogHelper.Write(String.Format("{0} begin", Url));
            try
            {
                // A disconnection flag reply sets Disconnected and skips parsing; any other reply
                // goes to HandleResponseContent.
                var json = WebServer.Instance().UploadActivityFile(this.DeliveryParam as string).Result;
                if (json == SiteConst.DisconnectedFlag)
                {
                    this.Disconnected = true;
                    return;
                }
                else
                    this.HandleResponseContent(json);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
            finally
            {
                LogHelper.Write(String.Format("{0} end", Url));
            }
        }
    }

    /// <summary>
    /// Looks up an activity by guid with a POST body from the inherited PostParam.
    /// </summary>
    public class CommandOfGetActivityInfoByGuid : Command<ClientResult<CheckActivityInfoModel>>
    {
        public CommandOfGetActivityInfoByGuid()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Activity/GetActivityInfoByGuid";
        }
    }

    /// <summary>
    /// Creates an activity record with its question and answer statistics.
    /// </summary>
    public class CommandOfAddActivity : Command<ClientResult<AcitivtyIdAndVersionModel>>
    {
        public CommandOfAddActivity()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Activity/AddActivity";
        }

        public override object PostParam()
        {
            // DeliveryParam must be an ActivityInfoParams, or the null from the as-cast throws on
            // Para.Guid.
            ActivityInfoParams Para = this.DeliveryParam as ActivityInfoParams;
            // Only Guid, FileName and Name are converted; the counts, rates, ids and TypeCode are
            // copied unchanged.
            ActivityInfoParams param = new ActivityInfoParams()
            {
                Guid = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Guid),
                FileName = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.FileName),
                Name = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(Para.Name),
                ClassId = Para.ClassId,
                SubjectId = Para.SubjectId,
                QuestionCount = Para.QuestionCount,
                AnswerRate = Para.AnswerRate,
                CorrectRate = Para.CorrectRate,
                AccountId = Para.AccountId,
                AnswerCount = Para.AnswerCount,
                CorrectCount = Para.CorrectCount,
                TypeCode = Para.TypeCode,
            };
            return param;
        }
    }

    /// <summary>
    /// Posts an activity question with the inherited PostParam, returning the same id and version
    /// model as the cloud question commands.
    /// </summary>
    public class CommandOfAddActivityQuestion : Command<ClientResult<CloudQuestionIdAndVersionModel>>
    {
        public CommandOfAddActivityQuestion()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Activity/AddActivityQuestion";
        }
    }

    /// <summary>
    /// Posts activity question info with the inherited PostParam.
    /// </summary>
    public class CommandOfAddActivityQuestionInfo : Command<ClientResult<CloudQuestionIdAndVersionModel>>
    {
        public CommandOfAddActivityQuestionInfo()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Cloud/AddActivityQuestionInfo";
        }
    }

    /// <summary>
    /// Fetches the answer records of an activity by guid, as a list.
    /// </summary>
    public class CommandOfGetActivityAnswerInfoByGuid : Command<ClientResult<IList<ActivityAnswerInfoModel>>>
    {
        public CommandOfGetActivityAnswerInfoByGuid()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Activity/GetActivityAnswerInfoByGuid";
        }
    }

    /// <summary>
    /// Submits a student's activity answers; the body comes from the inherited PostParam.
    /// </summary>
    public class CommandOfAddStudentActivityAnswers : Command<ClientResult>
    {
        public CommandOfAddStudentActivityAnswers()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Activity/AddStudentActivityAnswers2";
        }
    }

    public class CommandOfUpdateActivityIsFreeze : Command<ClientResult>
    {
        public CommandOfUpdateActivityIsFreeze()
        {
            this.Uid = 89;
            this.WithoutToken = false;
            this.Type = RequestType.Get;
        }

        public override string Uri()
        {
            // UriParam must be a boxed Int32; a null or another numeric type throws while
            // unboxing.
            var activityId = (Int32)this.UriParam;
            // The type value is fixed at 1 in the query; an activityId of 15 gives
            // "api/Activity/UpdateActivityIsFreeze?activityId=15&type=1".
            String Url = String.Format("api/Activity/UpdateActivityIsFreeze?activityId={0}&type=1", activityId);
            return Url;
        }
    }

    /// <summary>
    /// Loads one page of activities. The filter body comes from the inherited PostParam, because
    /// this class does not override it.
    /// </summary>
    public class CommandOfLoadActivityList : Command<ClientResult<PagedList<ActivityListItemModel>>>
    {
        public CommandOfLoadActivityList()
        {
            this.Uid = 90;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Activity/LoadActivityList";
        }

        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (this.LoadResult != VeldaRel.Business.Enum.LoadResult.Failed)
            {
                var Model = this.Model as PagedList<ActivityListItemModel>;
                // This uses the same last-page rule as the cloud question list: PageSize 10 with 3
                // items on page 1 gives Successed, while a full page or a PageIndex below 1 gives
                // More.
                if ((Model.PageIndex >= 1) && (Model.Items.Count < Model.PageSize))
                    this.LoadResult = VeldaRel.Business.Enum.LoadResult.Successed;
                else
                    this.LoadResult = VeldaRel.Business.Enum.LoadResult.More;
            }
        }
    }

    /// <summary>
    /// Deletes a list of activities, with the body supplied through the inherited PostParam.
    /// </summary>
    public class CommandOfDeleteActivityList : Command<ClientResult>
    {
        public CommandOfDeleteActivityList()
        {
            this.Uid = 90;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }

        public override string Uri()
        {
            return "api/Activity/DeleteActivityList";
        }
    }
}
