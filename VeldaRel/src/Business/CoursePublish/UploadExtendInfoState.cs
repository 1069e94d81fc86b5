/*
 * Extension-info upload step, reported at progress 0.45. When the extension version differs, it
 * uploads the extension-info zip, stores the returned model on the publisher and moves to
 * AddExtendInfoState. When the version is the same, it skips straight to UploadQuestionState.
 */
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.CoursePublish
{
    /// <summary>
    /// 说明：上传课件扩展信息处理状态
    /// </summary>
    public class UploadExtendInfoState : ICoursePublisherState
    {
        public UploadPartType Status
        {
            get { return UploadPartType.UploadExtendInfo; }
        }

        public double Progress
        {
            get { return 0.45; }
        }

        public string Step
        {
            get { return "上传课件扩展信息"; }
        }

        public void Do(CoursePublisher publisher)
        {
            if (!publisher.IsSameCourseExtendVersion())
            {
                string path = publisher.ExtInfoZipFile();
                var cmd = new CommandOfUploadExtInfo { DeliveryParam = path };
                // The handler captures publisher from the closure instead of a field. A failed
                // result notifies the publisher and leaves the flow in this state.
                cmd.NotifyResult += (t) =>
                {
                    if (t.LoadResult == LoadResult.Failed)
                    {
                        publisher.Notify(UploadResultType.Failed, t.GetErrorMessage());
                        return;
                    }
                    publisher.SetUploadCourseExtInfoModel((UploadCourseExtInfoModel)t.Model);
                    publisher.Change(new AddExtendInfoState());
                };
                BusinessCommandManager.Start(cmd);
            }
            else
            {
                publisher.Change(new UploadQuestionState());
            }
        }
    }
}
