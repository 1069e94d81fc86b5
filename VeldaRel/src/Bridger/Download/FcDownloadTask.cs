/*
 * Each instance runs a single native download task on a shared downloader and passes on only the
 * events for that task. Subclasses build one kind of task through DradarelDownloader.Instance() in
 * their constructor and call Init. Start attaches three handlers to the downloader once and starts
 * the task. Each handler compares native pointers to drop events from other tasks, then raises
 * this object's own event through a virtual On method. Completion detaches the handlers, so Cancel
 * does nothing after it.
 */
using System;
using VeldaRel.Business.Model;

namespace VeldaRel.Bridger.Download
{
    public abstract class FcDownloadTask
    {
        private DradarelDownloadTask _task;
        private DradarelDownloader _downloader;
        /// <summary>
        /// True while the handlers are attached to the downloader. This keeps repeated Start calls
        /// from attaching them twice, and Cancel reads it as the sign that a download is running.
        /// </summary>
        private bool _eventSet;
        public event TaskDownloadOverwriteEventHandle DownloadOverwrite;

        /// <summary>
        /// Returns the subscriber's answer, or 0 when nobody subscribed. With several subscribers
        /// the delegate call returns the value of the last one.
        /// </summary>
        protected virtual int OnDownloadOverwrite(DradarelDownloadTask task)
        {
            // The handler is copied into a local so that an unsubscribe between the null check and
            // the call cannot leave it null.
            TaskDownloadOverwriteEventHandle handle = DownloadOverwrite;
            if (handle != null) return handle(task);
            return 0;
        }

        public event TaskDownloadProgressEventHandle DownloadProgress;

        protected virtual void OnDownloadProgress(DradarelDownloadTask task, float progress)
        {
            TaskDownloadProgressEventHandle handle = DownloadProgress;
            if (handle != null) handle(task, progress);
        }

        public event TaskDownloadCompletedEventHandle DownloadCompleted;

        protected virtual void OnDownloadCompleted(DradarelDownloadTask task, bool suc, string errordescription)
        {
            TaskDownloadCompletedEventHandle handle = DownloadCompleted;
            if (handle != null) handle(task, suc, errordescription);
        }

        protected void Init(DradarelDownloader downloader, DradarelDownloadTask task)
        {
            _downloader = downloader;
            _task = task;
        }

        /// <summary>
        /// Init must have run first: a null task or downloader throws ArgumentOutOfRangeException
        /// before anything is attached.
        /// </summary>
        public void Start()
        {
            if (_task == null || _downloader == null)
            {
                throw new ArgumentOutOfRangeException("参数不能为Null.");
            }

            if (!_eventSet)
            {
                _eventSet = true;
                _downloader.DownloadOverwrite += _dradarelDownloader_DownloadOverwrite;
                _downloader.DownloadProgress += _dradarelDownloader_DownloadProgress;
                _downloader.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
            }

            // StartDownload is called on every Start, even when the handlers were already
            // attached.
            _downloader.StartDownload(_task);
        }

        /// <summary>
        /// Stops the task while it runs, that is after Start and before completion.
        /// </summary>
        public void Cancel()
        {
            // Before Start or after completion _eventSet is false, so the cancel call is skipped.
            if (_eventSet)
            {
                _downloader.CancelDownload(_task);
            }
        }

        /// <summary>
        /// The downloader raises events for all of its tasks, so the native pointers decide whether
        /// an event belongs here, not the wrapper objects. Events for other tasks answer 0.
        /// </summary>
        private int _dradarelDownloader_DownloadOverwrite(DradarelDownloadTask task)
        {
            if (_task.Ptr() != task.Ptr())
            {
                return 0;
            }

            int ret = OnDownloadOverwrite(task);
            return ret;
        }

        private void _dradarelDownloader_DownloadProgress(DradarelDownloadTask task, float progress)
        {
            // Progress for other tasks is dropped.
            if (_task.Ptr() != task.Ptr())
            {
                return;
            }
            OnDownloadProgress(task, progress);
        }

        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (_task.Ptr() != task.Ptr())
            {
                return;
            }
            // Subscribers hear of completion before the handlers are detached.
            OnDownloadCompleted(task, suc, errorDescription);

            // Once detached, a later Start attaches the handlers again.
            if (_eventSet)
            {
                _eventSet = false;
                _downloader.DownloadOverwrite -= _dradarelDownloader_DownloadOverwrite;
                _downloader.DownloadProgress -= _dradarelDownloader_DownloadProgress;
                _downloader.DownloadCompleted -= _dradarelDownloader_DownloadCompleted;
            }
        }
    }


    public class FcAttatchmentDownloadTask : FcDownloadTask
    {
        /// <summary>
        /// The md5, version and path identify the file on the task; the output path and file name
        /// are given when the task is created.
        /// </summary>
        public FcAttatchmentDownloadTask(string md5, int version, string filename, string path, string outputPath, DradarelDownloader downloader)
        {
            // The task is created through DradarelDownloader.Instance(), but it is run on the
            // downloader that was passed in.
            var task = DradarelDownloader.Instance().CreateAttatchmentFileTask(outputPath, filename);
            task.SetDownloadFile(md5, version, path);
            Init(downloader, task);
        }
    }

    public class FcPlanDesignDownloadTask : FcDownloadTask
    {
        public FcPlanDesignDownloadTask(string guid, int version, string filename, string path, DradarelDownloader downloader)
        {
            // The plan design task is created from the file name only, and the guid, version and
            // path are set on it afterward.
            var task = DradarelDownloader.Instance().CreatePlanDesignFileTask(filename);
            task.SetDownloadFile(guid, version, path);
            Init(downloader, task);
        }
    }

    public class FcCourseDownloadTask : FcDownloadTask
    {
        public FcCourseDownloadTask(CloudCourseDownloadModel info, int courseId, DradarelDownloader downloader)
        {
            // The course task takes its data from the download model and the course id through
            // SetModel.
            var task = DradarelDownloader.Instance().CreateCourseTask();
            task.SetModel(info, courseId);
            Init(downloader, task);
        }
    }

    public class FcActivityDownloadTask : FcDownloadTask
    {
        public FcActivityDownloadTask(string guid, int version, string zipFile, VeldaRel.Bridger.Activity.DradarelActivityManager manager, DradarelDownloader downloader)
        {
            // The activity manager is given when the task is created, and the zip file is set
            // afterward with the guid and version.
            var task = DradarelDownloader.Instance().CreateActivityTask(manager);
            task.SetDownloadFile(guid, version, zipFile);
            Init(downloader, task);
        }
    }

    public class FcQuestionDownloadTask : FcDownloadTask
    {
        public FcQuestionDownloadTask(QuestionTaskInfo info, DradarelQuestionManager manager, DradarelDownloader downloader)
        {
            // The question task takes the manager when it is created and its details from
            // QuestionTaskInfo through SetInfo.
            var task = DradarelDownloader.Instance().CreateQuestionTask(manager);
            task.SetInfo(info);
            Init(downloader, task);
        }
    }

    public class FcAnswerPackageDownloadTask : FcDownloadTask
    {
        public FcAnswerPackageDownloadTask(string guid, int version, string filename, DradarelAnswerPackageManager manager,
            DradarelDownloader downloader)
        {
            // The answer package task also takes its manager when it is created.
            var task = DradarelDownloader.Instance().CreateAnswerPackageTask(manager);
            task.SetDownloadFile(guid, version, filename);
            Init(downloader, task);
        }
    }

    public class FcMarkingPackageDownloadTask : FcDownloadTask
    {
        public FcMarkingPackageDownloadTask(string guid, int version, string filename, DradarelDownloader downloader)
        {
            // The marking package and ext info tasks take no manager, only guid, version and file
            // name.
            var task = DradarelDownloader.Instance().CreateMarkingPackageTask();
            task.SetDownloadFile(guid, version, filename);
            Init(downloader, task);
        }
    }

    public class FcExtInfoDownloadTask : FcDownloadTask
    {
        public FcExtInfoDownloadTask(string guid, int version, string filename, DradarelDownloader downloader)
        {
            var task = DradarelDownloader.Instance().CreateExtInfoTask();
            task.SetDownloadFile(guid, version, filename);
            Init(downloader, task);
        }
    }
}
