using System;
using VeldaRel.Business.Cmd;
using VeldaRel.Upload;
using VeldaRel.Business.DataAccess;
using Config;
using VeldaRel.Business.DataAccess.Process;
using Torlarel_Application;
using Torlarel_Application.Code;
using VeldaRel.Log;
using FC_Talking_Manager;
using fc_talking_manager_org_datalib;
using NimCore;
using Torlarel_Application.Ali;
using QINIU;
using Torlarel_Application.UploadFile;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.CoursePublish
{
    /// <summary>
    /// One stage of a course publish. Do acts on the given publisher, and the three properties
    /// report that stage's part, progress value and step text.
    /// </summary>
    public interface ICoursePublisherState
    {
        void Do(CoursePublisher publisher);
        UploadPartType Status { get; }
        double Progress { get; }
        string Step { get; }
    }
}
