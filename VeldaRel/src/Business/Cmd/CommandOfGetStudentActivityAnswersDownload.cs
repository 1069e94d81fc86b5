/*
 * Fetches the download path of one student's answer files for a question in an activity, using a
 * tokened GET that returns an ActivityAnswerDownInfoModel.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 获取学生作答文件下载路径
    /// </summary>
    public class CommandOfGetStudentActivityAnswersDownload : Command<ClientResult<ActivityAnswerDownInfoModel>>
    {
        public CommandOfGetStudentActivityAnswersDownload()
        {
            Uid = 91;
            WithoutToken = false;
            Type = RequestType.Get;
        }

        public override string Uri()
        {

            StudentActivityAnswersDownloadParams param = (StudentActivityAnswersDownloadParams)UriParam;
            // For example, StudentId 12, QuestionGuid "q" and ActivityGuid "a" give
            // "...?studentId=12&questionGuid=q&activityGuid=a".
            string uri = string.Format("api/Activity/GetStudentActivityAnswersDownload?studentId={0}&questionGuid={1}&activityGuid={2}", param.StudentId, param.QuestionGuid, param.ActivityGuid);
            return uri;
        }
    }
}
