/*
 * Keeps a list of download requests, each pairing a native-backed task with an optional sponsor,
 * and relays the overwrite, progress and completion callbacks of one shared DradarelDownloader to
 * the sponsor whose task has the same native pointer. The Create methods build typed task wrappers
 * on that downloader, and StartTask registers a request before starting it so that callbacks can
 * find it. A completed request is dropped from the list once its sponsor has been told. Close sets
 * a flag that silences the callbacks, then cancels and disposes every listed task and finally the
 * downloader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Pairs a task with the object that receives its callbacks; StartTask registers one instance
    /// per call.
    /// </summary>
    public class DownloadRequest
    {
        /// <summary>
        /// May be null: overwrite then answers 0, and progress and completion skip the request.
        /// </summary>
        public IDownloadTaskSponsor Sponsor;
        public DradarelDownloadTask Task;
    }

    /// <summary>
    /// Owns one DradarelDownloader and forwards its callbacks to the sponsor of the matching request.
    /// Matching uses the native pointer, because the task object in a callback need not be the
    /// wrapper stored in the request.
    /// </summary>
    public class DownloadTaskManager
    {
        /// <summary>
        /// Set by Close; each of the three callbacks checks it first and returns without touching
        /// _taskList or any sponsor.
        /// </summary>
        private bool _dispose;
        private readonly List<DownloadRequest> _taskList = new List<DownloadRequest>();
        private readonly DradarelDownloader _dradarelDownloader = new DradarelDownloader();

        public DownloadTaskManager()
        {
            _dradarelDownloader.Init(SiteConst.CloudDownloaderPath);
            _dradarelDownloader.DownloadOverwrite += _dradarelDownloader_DownloadOverwrite;
            _dradarelDownloader.DownloadProgress += _dradarelDownloader_DownloadProgress;
            _dradarelDownloader.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
        }

        private int _dradarelDownloader_DownloadOverwrite(DradarelDownloadTask task)
        {
            try {
                if (_dispose) {
                    return 0;
                }
                // The query runs lazily, and FirstOrDefault stops at the first request whose task
                // pointer matches and returns that sponsor's answer. With no match it yields 0,
                // and a matching request without a sponsor also gives 0. For example, if two
                // requests share one pointer, only the first one's answer is returned.
                var ret = (from t in _taskList
                    where t.Task.Ptr() == task.Ptr()
                    select t.Sponsor == null ? 0 : t.Sponsor.DownloadOverwrite(task)).FirstOrDefault();
                return ret;
            }
            catch (Exception e) {
                LogHelper.WriteException(e);
            }
            // Reached only when the lookup or the sponsor threw; the exception is logged and -1
            // goes back to the downloader.
            return -1;
        }

        private void _dradarelDownloader_DownloadProgress(DradarelDownloadTask task, float progress)
        {
            try {
                if (_dispose) {
                    return;
                }
                // Only the first matching request with a sponsor is notified; break ends the loop
                // after one call even if more requests share the pointer.
                foreach (var request in from t in _taskList
                    where t.Task.Ptr() == task.Ptr()
                    where t.Sponsor != null
                    select t) {
                    request.Sponsor.DownloadProgress(task, progress);
                    break;
                }
            }
            catch (Exception e) {
                LogHelper.WriteException(e);
            }
        }

        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            try {
                if (_dispose) {
                    return;
                }
                foreach (var request in from t in _taskList
                    where t.Task.Ptr() == task.Ptr()
                    where t.Sponsor != null
                    select t) {
                    request.Sponsor.DownloadCompleted(task, suc, errorDescription);
                    // Removing while enumerating works here only because break follows at once;
                    // another MoveNext on the changed List would throw InvalidOperationException.
                    // A matching request with a null sponsor is filtered out, so it stays in
                    // _taskList until Clear.
                    _taskList.Remove(request);
                    break;
                }
            }
            catch (Exception e) {
                LogHelper.WriteException(e);
            }
        }

        public void Close()
        {
            // Set before Clear so that callbacks arriving while tasks are cancelled and disposed
            // return at once, instead of reaching sponsors or removing entries from the list that
            // Clear is enumerating.
            _dispose = true;
            Clear();
            _dradarelDownloader.Dispose();
        }

        public void Clear()
        {
            // Cancels each task on the downloader before disposing its wrapper, then empties the
            // list; unlike Close it leaves _dispose false, so the downloader stays usable.
            foreach (var request in _taskList) {
                _dradarelDownloader.CancelDownload(request.Task);
                request.Task.Dispose();
            }
            _taskList.Clear();
        }

        public void StartTask(DownloadRequest request)
        {
            // Added before StartDownload so that a callback raised for this task already finds its
            // request.
            _taskList.Add(request);
            LogHelper.Write(string.Format("StartTask TaskType:{0}", request.Task.TaskType()));
            _dradarelDownloader.StartDownload(request.Task);
        }

        public DradarelCourseDownloadTask CreateCourseTask()
        {
            var baseTask = _dradarelDownloader.CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeCourse);
            if (baseTask == null) return null;
            // The typed wrapper is built on the same native pointer with addRef true, so it holds
            // a reference of its own apart from baseTask; this shared pointer is what the
            // callbacks match on. Null comes back when the downloader creates no task.
            var task = new DradarelCourseDownloadTask(baseTask.Ptr(), true);
            task.Init(App.LocalDradarelCourseManager(), App.CourseExtInfoManager());
            return task;
        }

        public DradarelQuestionDownloadTask CreateQuestionTask(DradarelQuestionManager manager)
        {
            var baseTask = _dradarelDownloader.CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion);
            if (baseTask == null) return null;
            var task = new DradarelQuestionDownloadTask(baseTask.Ptr(), true);
            task.Init(manager);
            return task;
        }

        public DradarelCourseExtInfoDownloadTask CreateExtInfoTask()
        {
            var baseTask = _dradarelDownloader.CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeCourseExtInfo);
            if (baseTask == null) return null;
            var task = new DradarelCourseExtInfoDownloadTask(baseTask.Ptr(), true);
            task.Init(App.CourseExtInfoManager());
            return task;
        }

        public DradarelAnswerPackageDownloadTask CreateAnswerPackageTask(DradarelAnswerPackageManager manager)
        {
            var basetask = _dradarelDownloader.CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeAnswerPackage);
            if (basetask == null) return null;
            DradarelAnswerPackageDownloadTask task = new DradarelAnswerPackageDownloadTask(basetask.Ptr(), true);
            task.Init(manager);
            return task;
        }

        public DradarelMarkingPackageDownloadTask CreateMarkingPackageTask()
        {
            var baseTask = _dradarelDownloader.CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeMarkingPackage);
            if (baseTask == null) return null;
            var task = new DradarelMarkingPackageDownloadTask(baseTask.Ptr(), true);
            task.Init(App.MarkingPackageManager());
            return task;
        }

        public DradarelGeneralFileDownloadTask CreateGeneralFileTask(string outputPath, string fileName)
        {
            var baseTask = _dradarelDownloader.CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeGeneralFile);
            if (baseTask == null) return null;
            DradarelGeneralFileDownloadTask task = new DradarelGeneralFileDownloadTask(baseTask.Ptr(), true);
            // outputPath and fileName go straight to Init together with the application's general
            // file manager.
            task.Init(App.GeneralFileManager(), outputPath, fileName);
            return task;
        }

        public DradarelActivityDownloadTask CreateActivityTask(DradarelActivityManager manager)
        {
            var baseTask = _dradarelDownloader.CreateTask(DradarelDownloadTaskType.DradarelDownloadTaskTypeActivity);
            if (baseTask == null) return null;
            DradarelActivityDownloadTask task = new DradarelActivityDownloadTask(baseTask.Ptr(), true);
            task.Init(manager);
            return task;
        }
    }
}
