using System.Windows;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.Download;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Http;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Common.Guide;

namespace VeldaRel
{
    /// <summary>
    /// The program: start-up checks, the shared course, answer, activity and template stores, and
    /// the exit duties. Each store is created on first use; the per-user ones are dropped at logout.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Each store below is built by its accessor on first call and kept until the matching
        /// Release or Clear method sets it back to null.
        /// </summary>
        private static DradarelCourseManager _localCourseManager;
        private static DradarelCourseManager _cacheCourseManager;
        private static DradarelCourseManager _tempCourseManager;
        private static DradarelCourseManager _tempSaveCourseManager;
        private static DradarelAnswerPackageManager _answerPackageManager;
        private static DradarelAnswerPackageManager _userAnswerPackageManager;
        private static DradarelActivityManager _cacheActivityManager;
        private static DradarelWhiteboardTemplateManager _userTemplateManager;
        private static DradarelWhiteboardTemplateManager _systemTemplateManager;

        /// <summary>
        /// 是否网页播放（尚无设置它的入口）
        /// </summary>
        public static bool IsWebPlay { get; private set; }

        /// <summary>
        /// 当前角色页面，用于重置滚动位置
        /// </summary>
        public static IContentViewer ContentViewer { get; set; }

        /// <summary>
        /// 本地课件：登录用户在自己的目录下，游客在公共目录下。
        /// </summary>
        public static DradarelCourseManager LocalDradarelCourseManager()
        {
            // Login state and user Id are read only when this store is first built. A later login
            // keeps the guest paths until ClearUserCourseManager drops the store.
            if (_localCourseManager == null)
            {
                var cfg = UserConfigInfos.Instance();
                // The parts are joined with no separator, so the path constants must carry their
                // own. Example: for Id 42 the path is BaseUserPath + "42" + BaseUserCoursePath.
                var coursePath = cfg.Logined ? SitePathConst.BaseUserPath + cfg.Id + SitePathConst.BaseUserCoursePath : SitePathConst.GuestCourseManagerPath;
                var questionPath = cfg.Logined ? SitePathConst.BaseUserPath + cfg.Id + SitePathConst.BaseUserQuestionLibPath : SitePathConst.GuestQuestionManagerPath;
                _localCourseManager = new DradarelCourseManager(coursePath, SiteConst.MaxLocalCourseCount,
                    new DradarelQuestionManager(questionPath, SiteConst.QuestionMaxCount));
            }
            return _localCourseManager;
        }

        public static DradarelCourseManager CacheDradarelCourseManager()
        {
            return _cacheCourseManager ?? (_cacheCourseManager = new DradarelCourseManager(SitePathConst.CacheCourseManagerPath,
                SiteConst.MaxCacheCount, new DradarelQuestionManager(SitePathConst.CacheQuestionManagerPath, SiteConst.QuestionMaxCount)));
        }

        public static DradarelCourseManager TempDradarelCourseManager()
        {
            return _tempCourseManager ?? (_tempCourseManager = new DradarelCourseManager(SitePathConst.TempCourseManagerPath,
                SiteConst.MaxTempCourseCount, new DradarelQuestionManager(SitePathConst.TempQuestionManagerPath, SiteConst.QuestionMaxCount)));
        }

        public static DradarelCourseManager TempSaveDradarelCourseManager()
        {
            return _tempSaveCourseManager ?? (_tempSaveCourseManager = new DradarelCourseManager(SitePathConst.TempSaveCourseManagerPath,
                SiteConst.MaxTempCourseCount, new DradarelQuestionManager(SitePathConst.TempSaveQuestionManagerPath, SiteConst.QuestionMaxCount)));
        }

        public static DradarelAnswerPackageManager AnswerPackageManager()
        {
            return _answerPackageManager ?? (_answerPackageManager = new DradarelAnswerPackageManager(SitePathConst.AnswerPackageManagerPath,
                SiteConst.AnswerPackageMaxCount));
        }

        public static DradarelAnswerPackageManager UserAnswerPackageManager()
        {
            // The user Id is read at first call without a Logined check, and the store keeps that
            // path until ClearUserCourseManager drops it.
            return _userAnswerPackageManager ?? (_userAnswerPackageManager = new DradarelAnswerPackageManager(
                SitePathConst.BaseUserPath + UserConfigInfos.Instance().Id + SitePathConst.BaseUserAnswerPackagePath, SiteConst.UserAnswerPackageMaxCount));
        }

        public static DradarelActivityManager CacheActivityManager()
        {
            // Building this store also builds the shared answer package store and the cache course
            // store, and both are attached after Init.
            if (_cacheActivityManager == null)
            {
                _cacheActivityManager = new DradarelActivityManager();
                _cacheActivityManager.Init(SitePathConst.CacheActivityPath, SiteConst.MaxCacheCount);
                _cacheActivityManager.SetAnswerPackageManager(AnswerPackageManager());
                _cacheActivityManager.SetQuestionManager(CacheDradarelCourseManager().QuestionLibrary());
            }
            return _cacheActivityManager;
        }

        public static DradarelWhiteboardTemplateManager UserTemplateManager()
        {
            return _userTemplateManager ?? (_userTemplateManager = new DradarelWhiteboardTemplateManager(SitePathConst.UserTemplateManagerPath,
                SiteConst.UserTemplateMaxCount));
        }

        public static DradarelWhiteboardTemplateManager SystemTemplateManager()
        {
            return _systemTemplateManager ?? (_systemTemplateManager = new DradarelWhiteboardTemplateManager(SitePathConst.SystemTemplateManagerPath,
                SiteConst.SystemTemplateMaxCount));
        }

        /// <summary>
        /// Dispose runs only when a store exists. The next accessor call then builds a fresh one.
        /// </summary>
        public static void ReleaseUserTemplateManager()
        {
            _userTemplateManager?.Dispose();
            _userTemplateManager = null;
        }

        public static void ReleaseSystemTemplateManager()
        {
            _systemTemplateManager?.Dispose();
            _systemTemplateManager = null;
        }

        /// <summary>
        /// 退出登录或修改密码后释放当前用户的课件与作答包，下次使用时按新用户重建。
        /// </summary>
        public static void ClearUserCourseManager()
        {
            // Only the two per-user stores are dropped. The cache, temp and template stores
            // survive a logout.
            _localCourseManager?.Dispose();
            _localCourseManager = null;
            _userAnswerPackageManager?.Dispose();
            _userAnswerPackageManager = null;
        }

        public void DoResetScrollViewerPos()
        {
            ContentViewer?.ResetScrollPos();
        }

        /// <summary>
        /// 初始化运行环境。返回 0 成功，-1 获取设备ID失败，1 加载组件失败（见 ProgramEnvironmentChecker.ErrorMessag）。
        /// </summary>
        public int InitEnvironment(IInitEvent initEvent)
        {
            LogHelper.Write("program start");
            initEvent.SetMsg("正在检查运行环境...");
            // A failed check returns before the device Id or any whiteboard set-up is touched.
            // Only this failure is logged here.
            if (!ProgramEnvironmentChecker.Check())
            {
                LogHelper.Write(ProgramEnvironmentChecker.ErrorMessag);
                return 1;
            }
            // An empty or whitespace device Id stops start-up before the whiteboard, template and
            // font set-up.
            if (string.IsNullOrWhiteSpace(DeviceManager.UniqueId()))
            {
                return -1;
            }
            initEvent.SetMsg("正在初始化白板...");
            DradarelWhiteboardConfiger.Config();
            SystemTemplateResourceManager.Config();
            DradarelFontLibrary.Init();
            CacheServerConfig.Instance().Set();
            return 0;
        }

        /// <summary>
        /// 释放原生管理器与网络连接；版本更新退出时启动安装程序。
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // Every native manager and the web server are released before the installer is
            // launched. base.OnExit comes last, so Exit event handlers run after this clean-up.
            DradarelCourseDownloader.FinalRelease();
            DradarelCourseExportor.FinalRelease();
            DradarelGeneralFileManager.FinalRelease();
            DradarelCourseExtInfoManager.FinalRelease();
            DradarelWhiteboardDirManager.FinalRelease();
            DradarelWhiteboardBackgroundPatternManager.FinalRelease();
            DradarelMarkingPackageManager.FinalRelease();
            BusinessCommandManager.FinalRelease();
            BackgroudCommandManager.FinalRelease();
            WebServer.Instance().Dispose();
            // Only an update exit starts the installer; every other exit skips it.
            if (SoftwareUpdater.Instance().Type == ExitType.UpdateExit)
            {
                ProcessInstaller.StartUpdate(SoftwareUpdater.Instance().UpdateFilePath);
            }
            LogHelper.Write("program exit");
            base.OnExit(e);
        }
    }
}
