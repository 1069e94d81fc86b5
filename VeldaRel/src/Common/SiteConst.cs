using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Log;
using System.Drawing;
using System.Text;
using VeldaRel.Model;

namespace VeldaRel.Common
{
    /// <summary>
    /// Central store of fixed limits, texts and paths. Folder paths built from AppDataPath or
    /// BaseDirectoryPath are recomputed on every read and end with a separator, so callers append
    /// names directly; exceptions are noted below. The four question-length fields are const, so
    /// their values are copied into each using assembly at compile time and a change reaches those
    /// assemblies only when they are rebuilt. 12480 is eight times the 1560 used for title and
    /// answer content.
    /// </summary>
    public class SiteConst
    {
        /// <summary>
        /// 题库题目GUID长度
        /// </summary>
        public const int DradarelQuestionInfoGuidLength = 260;

        /// <summary>
        /// 题库题干标题内容长度
        /// </summary>
        public const int DradarelQuestionInfoTitleContentLength = 1560;

        /// <summary>
        /// 题库客观题选项内容长度
        /// </summary>
        public const int DradarelQuestionInfoOptionContentLength = 12480;


        /// <summary>
        /// 题库解析/答案内容长度
        /// </summary>
        public const int DradarelQuestionInfoAnswerContentLength = 1560;

        /// <summary>
        /// 按照“创建时间”排序
        /// </summary>
        public static string CreateTimeOrderBy
        {
            get
            {
                return "CreateTime";
            }
        }

        /// <summary>
        /// 按照“修改时间”排序
        /// </summary>
        public static string ModifyTimeOrderBy
        {
            get
            {
                return "ModifyTime";
            }
        }

        /// <summary>
        /// 选择间隔
        /// </summary>
        public static int SelectInterval
        {
            get
            {
                return 200;
            }
        }

        /// <summary>
        /// 修改密码文本
        /// </summary>
        public static string ModifyPasswordHintText
        {
            get { return "修改密码成功，请重新登录。"; }
        }

        /// <summary>
        /// 全部科目名
        /// </summary>
        public static string AllSubjectsName
        {
            get { return "全部"; }
        }

        /// <summary>
        /// 激光笔移动间隔
        /// </summary>
        public static int LaserInterval
        {
            get
            {
                return 20;
            }
        }

        /// <summary>
        /// 缓冲中
        /// </summary>
        public static string BufferingHint
        {
            get { return "缓冲中"; }
        }

        /// <summary>
        /// 左下角气泡提示间隔
        /// </summary>
        public static int ToastInterval
        {
            get
            {
                // Equal to the default interval of Toaster.Toast, so passing it gives the same
                // duration as leaving the argument out.
                return 2000;
            }
        }


        /// <summary>
        /// 左下角气泡提示间隔[失败]
        /// </summary>
        public static int ToastImportFailedInterval
        {
            get
            {
                // Twice ToastInterval, so failure notices stay up twice as long.
                return 4000;
            }
        }

        /// <summary>
        /// 与服务端通信超时时间值
        /// </summary>
        public static int SerivceTimeout
        {
            get
            {
                // These three timeouts are on a different scale from DownPackTimeout (20000) and
                // DownQuestionTimeout (5000). Check the unit each consumer expects before moving a
                // value between them.
                return 30;
            }
        }

        /// <summary>
        /// 上传文件超时时间值
        /// </summary>
        public static int UploadFileTimeout
        {
            get
            {
                return 600;
            }
        }

        /// <summary>
        /// 上传图片超时时间值
        /// </summary>
        public static int UploadPictureTimeout
        {
            get
            {
                return 120;
            }
        }

        /// <summary>
        /// 项目基础目录
        /// </summary>
        public static string BaseDirectoryPath
        {
            // Ends with a directory separator, so the fields below append relative paths to it
            // without adding one.
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// 项目工作目录
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                // GetEnvironmentVariable returns null rather than throwing when the variable is
                // missing. Null concatenates as empty, so the result is then "\VeldaRel\",
                // rooted at the current drive. The catch only covers the call failing outright.
                try
                {
                    return Environment.GetEnvironmentVariable("appdata") + "\\VeldaRel\\";
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Application.Current.MainWindow, "获取不到Appdata路径");
                    LogHelper.WriteException(ex);
                    // Environment.Exit ends the process, so the return below is never reached and
                    // only satisfies the compiler.
                    Environment.Exit(0);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// 日志路径
        /// </summary>
        public static string LogPath
        {
            get
            {
                return AppDataPath + "log\\";
            }
        }

        /// <summary>
        /// Static readonly fields are initialized in textual order on first use of the class. Keep
        /// each URL field above the image field that reads it.
        /// </summary>
        public static readonly string ClassDefaultPictureUrl = BaseDirectoryPath + "images\\ui\\class_default.png";
        public static readonly string CourseDefaultPictureUrl = BaseDirectoryPath + "images\\ui\\course_default.png";
        public static readonly string LoadErrorDefaultPictureUrl = BaseDirectoryPath + "images\\ui\\cloaderror_default.png";
        public static readonly string LogoDefaultPictureUrl = BaseDirectoryPath + "images\\ui\\studcnt_class_logo.png";
        public static readonly string HomeworkDefaultPictureUrl = BaseDirectoryPath + "images\\ui\\studcnt_class_zuoyedanthumbnail.png";

        /// <summary>
        /// All default images load during type initialization. If any of these loads throws, the
        /// type initializer fails, and every later access to any SiteConst member throws
        /// TypeInitializationException.
        /// </summary>
        public static readonly BitmapImage ClassDefaultPicture = BitmapLoader.CreateNoPosition(ClassDefaultPictureUrl, UriKind.Absolute);//班级默认图片
        public static readonly BitmapImage CourseDefaultPicture = BitmapLoader.CreateNoPosition(CourseDefaultPictureUrl, UriKind.Absolute);//课堂默认图片
        public static readonly BitmapImage QuestionDefaultPicture = BitmapLoader.CreateNoPosition(LoadErrorDefaultPictureUrl, UriKind.Absolute);//题目默认图片
        public static readonly BitmapImage LogoDefaultPicture = BitmapLoader.CreateNoPosition(LogoDefaultPictureUrl, UriKind.Absolute);//logo默认图片
        public static readonly BitmapImage HomeWorkDefaultPicture = BitmapLoader.CreateNoPosition(HomeworkDefaultPictureUrl, UriKind.Absolute);//作业单默认图片

        /// <summary>
        /// 保存用户信息的根路径
        /// </summary>
        public static string BaseUserPath
        {
            get
            {
                // Every folder under AppDataPath shares that root, so changing AppDataPath moves
                // all of them together.
                return SiteConst.AppDataPath + "user\\";
            }
        }

        /// <summary>
        /// 保存用户课堂信息的相对路径
        /// </summary>
        public static string BaseUserCoursePath
        {
            get
            {
                // The relative user paths start and end with a backslash. This lets them sit
                // between a preceding segment and a following name without extra separators.
                return "\\course\\";
            }
        }

        /// <summary>
        /// 保存用户题库信息的相对路径
        /// </summary>
        public static string BaseUserQuestionLibPath
        {
            get
            {
                return "\\question_lib\\";
            }
        }

        /// <summary>
        /// 保存用户学生活动包信息的相对路径
        /// </summary>
        public static string BaseUserStudentActivityPath
        {
            get
            {
                return "\\student_activity\\";
            }
        }

        /// <summary>
        /// 保存用户答案包信息的相对路径
        /// </summary>
        public static string BaseUserAnswerPackagePath
        {
            get
            {
                return "\\user_answer_package\\";
            }
        }

        /// <summary>
        /// 保存活动课堂包的根目录
        /// </summary>
        public static string BaseActivityManagerPath
        {
            get
            {
                return "\\activity_manager\\";
            }
        }

        /// <summary>
        /// 课堂管理器路径
        /// </summary>
        public static string GuestCourseManagerPath
        {
            get
            {
                // This course folder sits directly under AppDataPath, apart from the per-user
                // folders under BaseUserPath.
                return AppDataPath + "course\\";
            }
        }

        /// <summary>
        /// 题目管理器路径
        /// </summary>
        public static string GuestQuestionManagerPath
        {
            get
            {
                return AppDataPath + "question_manager\\";
            }
        }

        /// <summary>
        /// 本地课堂存放本地课堂路径
        /// </summary>
        public static string TempCourseManagerPath
        {
            get { return AppDataPath + "temp_course\\"; }
        }
        /// <summary>
        /// 从云课堂下载课件存放路径
        /// </summary>
        public static string TempSaveCourseManagerPath
        {
            get { return AppDataPath + "temp_save_course\\"; }
        }
        /// <summary>
        /// 本地题目存放路径
        /// </summary>
        public static string TempQuestionManagerPath
        {
            get { return AppDataPath + "temp_question_manager\\"; }
        }

        /// <summary>
        /// 从云端下载题目存放路径
        /// </summary>
        public static string TempSaveQuestionManagerPath
        {
            get { return AppDataPath + "temp_save_question_manager\\"; }
        }

        /// <summary>
        /// 缓存课堂包路径
        /// </summary>
        public static string CacheCourseManagerPath
        {
            get { return AppDataPath + "cache_course\\"; }
        }

        /// <summary>
        /// 缓存题目包路径
        /// </summary>
        public static string CacheQuestionManagerPath
        {
            get { return AppDataPath + "temp_question_manager\\"; }
        }

        /// <summary>
        /// 搜索到的题目存放路径
        /// </summary>
        public static string SearchedQuestionPath
        {
            get { return AppDataPath + "searched_question_manager\\"; }
        }

        /// <summary>
        /// 搜索到的课件存放路径
        /// </summary>
        public static string SearchedCoursePath
        {
            get { return AppDataPath + "searched_course_manager\\"; }
        }

        /// <summary>
        /// 缓存答案包路径
        /// </summary>
        public static string CacheAnswerFilePath
        {
            get { return AppDataPath + "cache_answer\\"; }
        }

        /// <summary>
        /// 云课堂下载路径
        /// </summary>
        public static string CourseDownloadPath
        {
            get { return AppDataPath + "download_temp\\"; }
        }

        /// <summary>
        /// 缓存活动课堂包 路径
        /// </summary>
        public static string CacheActivityPath
        {
            get { return AppDataPath + "cache_activity\\"; }
        }

        /// <summary>
        /// 扩展信息包管理器路径
        /// </summary>
        public static string ExtInfoManagerPath
        {
            get
            {
                return AppDataPath + "ext_info_manager\\";
            }
        }

        /// <summary>
        /// 通用文件包管理器路径
        /// </summary>
        public static string GeneralFileManagerPath
        {
            get
            {
                return AppDataPath + "general_file_manager\\";
            }
        }

        /// <summary>
        /// 课件目录包管理器路径
        /// </summary>
        public static string WhiteboardDirectoryManagerPath
        {
            get
            {
                return AppDataPath + "whiteboard_directory_manager\\";
            }
        }

        /// <summary>
        /// 系统模板资源管理器路径
        /// </summary>
        public static string SystemTemplateManagerPath
        {
            get
            {
                return AppDataPath + "system_template_manager\\";
            }
        }

        /// <summary>
        /// 用户模板资源管理器路径
        /// </summary>
        public static string UserTemplateManagerPath
        {
            get
            {
                return AppDataPath + "user_template_manager\\";
            }
        }

        /// <summary>
        /// 答案资源包管理器路径
        /// </summary>
        public static string AnswerPackageManagerPath
        {
            get
            {
                return AppDataPath + "answer_package_manager\\";
            }
        }

        /// <summary>
        /// 批注资源包管理器路径
        /// </summary>
        public static string MarkingPackageManagerPath
        {
            get
            {
                return AppDataPath + "marking_package_manager\\";
            }
        }

        /// <summary>
        /// 图形目录包管理器路径
        /// </summary>
        public static string GraphicsDirectoryManagerPath
        {
            get
            {
                return AppDataPath + "graphics_directory_manager\\";
            }
        }

        public static string SystemTemplateResourceZipDirecoty
        {
            get
            {
                // Lives under the installation folder, unlike the per-user manager folders above.
                string curPath = AppDomain.CurrentDomain.BaseDirectory + "system_template_zip_directory\\";
                return curPath;
            }
        }

        /// <summary>
        /// 底纹实体文件路径
        /// </summary>
        public static string PatternFilePath
        {
            get
            {
                // Windows file APIs accept forward slashes alongside backslashes. Pattern files
                // and their thumbnails share this one folder.
                string curPath = AppDomain.CurrentDomain.BaseDirectory + @"Images/board/";
                return curPath;
            }
        }

        /// <summary>
        /// 底纹缩略图文件路径
        /// </summary>
        public static string PatternThumbnailPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory + @"Images/board/";
            }
        }

        /// <summary>
        /// MS Office文档临时文件路径
        /// </summary>
        public static string MSOfficeFilePath
        {
            get
            {
                // Ends with a forward slash, so appended backslash segments give mixed separators,
                // which Windows accepts.
                return string.Concat(AppDataPath, "ms_office_file/");
            }
        }

        /// <summary>
        /// 图片缓存回收站目录路径
        /// </summary>
        public static string ImageRecyclerPath
        {
            get
            {
                return string.Concat(AppDataPath, "RecyclerPath/");
            }
        }

        /// <summary>
        /// 云下载路径
        /// </summary>
        public static string CloudDownloaderPath
        {
            get
            {
                return string.Concat(AppDataPath, "cloud_download\\");
            }
        }

        /// <summary>
        /// 获取题库资源下载路径
        /// </summary>
        public static string ResourceDownloaderPath
        {
            get
            {
                try
                {
                    // DoNotVerify returns the path even when the folder does not exist yet.
                    string downPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                    // Cuts the roaming path back to the profile root, for example
                    // "C:\Users\x\AppData\Roaming" becomes "C:\Users\x\", then appends the
                    // Downloads subfolder. The match ignores case. If "AppData\Roaming" is absent,
                    // LastIndexOf gives -1, Substring throws, and the catch falls back to a folder
                    // under AppDataPath.
                    string systemDisk = downPath.Substring(0, downPath.LastIndexOf(@"AppData\Roaming", StringComparison.CurrentCultureIgnoreCase));
                    systemDisk += @"Downloads\wdwkdownload\";
                    return systemDisk;
                }
                catch (Exception)
                {
                    return string.Concat(AppDataPath, "wdwkdownload\\");
                }
            }
        }

        #region 常量定义
        /// <summary>
        /// 用户播放记录管理器
        /// </summary>
        public static string PlayRecordManagerPath
        {
            get { return string.Concat(AppDataPath, "play_record_manager\\"); }
        }
        /// <summary>
        /// 题库管理器最大容量
        /// </summary>
        public static int QuestionMaxCount
        {
            get
            {
                return 300;
            }
        }

        /// <summary>
        /// 扩展信息管理器最大容量
        /// </summary>
        public static int ExtInfoMaxCount
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// 通用文件管理器最大容量
        /// </summary>
        public static int GeneralFileMaxCount
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// 课件目录管理器最大容量
        /// </summary>
        public static int WhiteboardDirectoryMaxCount
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// 系统模板管理器最大容量
        /// </summary>
        public static int SystemTemplateMaxCount
        {
            get
            {
                // The zero is returned as is; what a zero capacity means is decided by the reader.
                // The same applies to UserTemplateMaxCount, GraphicsDirectoryMaxCount and
                // MaxLocalCourseCount.
                return 0;
            }
        }

        /// <summary>
        /// 用户模板管理器最大容量
        /// </summary>
        public static int UserTemplateMaxCount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 答案资源包管理器最大容量
        /// </summary>
        public static int AnswerPackageMaxCount
        {
            get
            {
                return 1000;
            }
        }

        /// <summary>
        /// 用户答案资源包管理器最大容量
        /// </summary>
        public static int UserAnswerPackageMaxCount
        {
            get
            {
                return 10000;
            }
        }

        /// <summary>
        /// 批注资源包管理器最大容量
        /// </summary>
        public static int MarkingPackageMaxCount
        {
            get
            {
                return 150;
            }
        }

        /// <summary>
        /// 图形目录管理器最大容量
        /// </summary>
        public static int GraphicsDirectoryMaxCount
        {
            get
            {
                return 0;
            }
        }


        /// <summary>
        /// 图片缓存目录
        /// </summary>
        public static string PictureCachePath
        {
            get { return string.Concat(AppDataPath, "pictures\\"); }
        }

        #region 白板1.0
        #region 触摸时使用的常量
        /// <summary>
        /// 画笔电脑刷新率（时间毫秒值）
        /// </summary>
        public static int PenIntervalInPC
        {
            get
            {
                // Values are milliseconds between refreshes, so a larger value refreshes less
                // often. The tablet eraser at 80 is the slowest.
                return 40;
            }
        }

        /// <summary>
        /// 画笔平板刷新率（时间毫秒值）
        /// </summary>
        public static int PenIntervalInTabletPC
        {
            get
            {
                return 30;
            }
        }

        /// <summary>
        /// 橡皮电脑刷新率（时间毫秒值）
        /// </summary>
        public static int EraserIntervalInPC
        {
            get
            {
                return 40;
            }
        }

        /// <summary>
        /// 橡皮平板刷新率（时间毫秒值）
        /// </summary>
        public static int EraserIntervalInTabletPC
        {
            get
            {
                return 80;
            }
        }
        #endregion

        #region 初始化加载试题控制参数
        /// <summary>
        /// 当试题显示时距屏幕边界的距离
        /// </summary>
        public static int Inset
        {
            get { return 20; }
        }

        /// <summary>
        /// 是否自动适时试题的大小
        /// </summary>
        public static bool IsAutoFit
        {
            get { return true; }
        }

        /// <summary>
        /// 持续时间
        /// </summary>
        public static int ContinuingInterval
        {
            get { return 1000; }
        }

        /// <summary>
        /// 校正屏幕最大值
        /// </summary>
        public static int OffsetScreenInterval
        {
            get { return 40; }
        }
        #endregion

        #region 分页控制参数
        /// <summary>
        /// 每页的大小
        /// </summary>
        public static int OnePaseSize
        {
            get
            {
                return 20;
            }
        }

        /// <summary>
        /// 连翻时的最小移动间隔
        /// </summary>
        public static int ContinuingDistance
        {
            get { return 5; }
        }
        #endregion
        #endregion

        #region 白板差值计算常量
        /// <summary>
        /// 浮点数比较公差
        /// </summary>
        public static double Tolerance
        {
            get { return 0.0001d; }
        }
        #endregion

        #region 用户设置
        /// <summary>
        /// 最小的密码长度
        /// </summary>
        public static int MinPasswordLength
        {
            get { return 6; }
        }
        #endregion

        #region 磁盘空间资源配置
        /// <summary>
        /// 留给系统最低磁盘值
        /// </summary>
        public static int ReservedDiscSpace
        {
            // 5 * 1024 * 1024 = 5,242,880, which is 5 MiB when read as bytes. These size products
            // are constant int expressions, so one that exceeded int.MaxValue would be rejected by
            // the compiler rather than wrap.
            get { return 5 * 1024 * 1024; }
        }
        #endregion

        #region 白板电子图书
        /// <summary>
        /// 适合竖向图的标准宽
        /// </summary>
        public static int FitPhotoWidth
        {
            get { return 1024; }
        }

        /// <summary>
        /// 适合竖向图的标准高
        /// </summary>
        public static int FitPhotoHeight
        {
            get { return 768; }
        }
        #endregion

        #region 标签
        /// <summary>
        /// 每种类型标签最大数量
        /// </summary>
        public static int TagMaxCount
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// 每个标签最大文本长度
        /// </summary>
        public static int TagTextMaxCount
        {
            get
            {
                return 20;
            }
        }
        #endregion
        #endregion

        #region 登录状态
        /// <summary>
        /// 在别处登陆
        /// </summary>
        public static string DisconnectedFlag
        {
            get
            {
                return "您的账号已在其它地方登入,请重新登录再操作!";
            }
        }
        #endregion

        #region DownloadManager
        /// <summary>
        /// 系统外网地址
        /// </summary>
        public static string PublicServiceUrl
        {
            get
            {
                return "http://service.example:8886/";
            }
        }

        /// <summary>
        /// 系统内测地址
        /// </summary>
        public static string TestServiceUrl
        {
            get
            {
                return "http://192.168.200.65:8886/";
            }
        }

        /// <summary>
        /// 系统开发地址
        /// </summary>
        public static string DevelopServiceUrl
        {
            get
            {
                return "http://192.168.200.65:8884/ ";
            }
        }

        /// <summary>
        /// 合作链接
        /// </summary>
        public static string CooperationLinkUrl
        {
            get
            {
                return "http://www.jinshuju.net/f/dUmpOC";
            }
        }

        /// <summary>
        /// 支付链接
        /// </summary>

        public static string PayLinkUrl
        {
            get
            {
                return "http://192.168.100.218:8889/Member/wklogin.aspx";
            }
        }
        /// <summary>
        /// 安装包文件夹路径
        /// </summary>
        public static string PackDirectoryPath
        {
            get
            {
                return AppDataPath + "setupdir\\";
            }
        }
        /// <summary>
        /// 安装包文件夹路径2
        /// </summary>
        public static string PackDirectoryPath2
        {
            get
            {
                // The installation folder itself, whereas PackDirectoryPath lies under AppData.
                return SiteConst.BaseDirectoryPath;
            }
        }

        /// <summary>
        /// 缓存广告图片的文件夹路径
        /// </summary>
        public static string AdvertImagePath
        {
            get
            {
                return AppDataPath + "advertdir\\Image\\";
            }
        }
        #endregion

        #region web页面交互
        /// <summary>
        /// 题型的文件路径
        /// </summary>
        public static string QuestionHtml
        {
            get
            {
                string path = Path.Combine("file:///", AppDomain.CurrentDomain.BaseDirectory, @"DradarelQuestionHtml/src/QuestionFrame.html");
                return path;
            }
        }

        /// <summary>
        /// 题型html缓存路径
        /// </summary>
        public static string QuestionHtmlCachePath
        {
            // No trailing separator, unlike most paths here. Add one before appending a file name.
            get { return SiteConst.BaseDirectoryPath + @"chromiumcachepath"; }
        }

        public static string QuestionHtmlImageTempPath
        {
            get { return SiteConst.BaseDirectoryPath + @"DradarelQuestionHtml\src\temp\"; }
        }

        /// <summary>
        /// cefsharp log路径
        /// </summary>
        public static string CefSharpLogPath
        {
            // Also has no trailing separator. This folder is under AppData while CefSharpLogFile
            // is in the installation folder, so the two do not share a root.
            get { return SiteConst.AppDataPath + "ceflog"; }
        }

        /// <summary>
        /// cefsharp log文件
        /// </summary>
        public static string CefSharpLogFile
        {
            get { return SiteConst.BaseDirectoryPath + "cefsharplog.txt"; }
        }

        /// <summary>
        /// 机构代码出错提示
        /// </summary>
        public static string AgencyCodeError
        {
            get { return "该机构代码不存在，请重新输入"; }
        }
        #endregion

        #region 数据添加
        /// <summary>
        /// 获取数据库位置
        /// </summary>
        public static string DatabaseFile
        {
            get
            {
                // With DatabaseVersion "1.0" this gives "<AppDataPath>database\database_1.0.db".
                // Changing the version string points the program at a different file and leaves
                // the old one untouched.
                return string.Concat(AppDataPath, "database\\database_", DatabaseVersion, ".db");
            }
        }
        #endregion

        /// <summary>
        /// 安装包名
        /// </summary>
        public static string PackName
        {
            get
            {
                return "VeldaRel Pack.exe";
            }
        }

        /// <summary>
        /// 定义下载课件包状态超时时间
        /// </summary>
        public static int DownPackTimeout
        {
            get
            {
                return 20000;
            }
        }

        /// <summary>
        /// 定义下载题目状态超时时间
        /// </summary>
        public static int DownQuestionTimeout
        {
            get
            {
                return 5000;
            }
        }

        /// <summary>
        /// 本地课件最大个数
        /// </summary>
        public static int MaxLocalCourseCount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 临时课件最大个数
        /// </summary>
        public static int MaxTempCourseCount
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// 缓存课件最大个数
        /// </summary>
        public static int MaxCacheCount
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// 课件的最大名字长度
        /// </summary>
        public static int MaxCourseNameCount
        {
            get
            {
                return 40;
            }
        }

        /// <summary>
        /// 题目的最大名字长度
        /// </summary>
        public static int MaxQuestionNameCount
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// 选择题的选项最大长度
        /// </summary>
        public static int MaxOptionTextCount
        {
            get
            {
                return 500;
            }
        }

        /// <summary>
        /// 选择题的文本最大长度
        /// </summary>
        public static int MaxContentTextCount
        {
            get
            {
                return 500;
            }
        }

        /// <summary>
        /// 选择题的文本最大长度
        /// </summary>
        public static int MaxRelatedContentTextCount
        {
            get
            {
                return 5000;
            }
        }


        /// <summary>
        /// 题目的最大长度
        /// </summary>
        public static int MaxNoticeLength
        {
            get
            {
                return 500;
            }
        }

        /// <summary>
        /// 题干的文本最大长度
        /// </summary>
        public static int MaxStemCount
        {
            get
            {
                return 500;
            }
        }


        /// <summary>
        /// 答案的文本最大长度
        /// </summary>
        public static int MaxAnswerTextCount
        {
            get
            {
                return 500;
            }
        }

        /// <summary>
        /// Gif文件最大长度
        /// </summary>
        public static int MaxGifFileLenth
        {
            get
            {
                // 5 * 1024 * 1024 = 5,242,880.
                return 5 * 1024 * 1024;
            }
        }

        /// <summary>
        /// Video文件最大长度
        /// </summary>
        public static int MaxVideoFileLenth
        {
            get
            {
                // 5 * 10 * 1024 * 1024 = 52,428,800, ten times the GIF limit.
                return 5 * 10 * 1024 * 1024;
            }
        }

        /// <summary>
        /// Plan文件最大长度
        /// </summary>
        public static int MaxPlanFileLength
        {
            get
            {
                // 2 * 1024 * 1024 = 2,097,152.
                return 2 * 1024 * 1024;
            }
        }

        /// <summary>
        /// 附件文件最大长度
        /// </summary>
        public static int MaxAttatchmentFileLength
        {
            get
            {
                // 10 * 1024 * 1024 = 10,485,760.
                return 10 * 1024 * 1024;
            }
        }

        public static int SaveInterval
        {
            get
            {
                return 10;
            }
        }

        public static float[] PenWeights
        {
            get
            {
                // A new array is built on every read, so a caller can change its copy without
                // affecting other callers. Cache the result when reading it in a loop. These
                // values (1, 4, 8) differ from InkingWeights (1, 5, 10).
                return new float[] { 1f, 4f, 8f };
            }
        }

        public static float[] IndicatorWeights
        {
            get
            {
                // Same values as InkingWeights and MarkingWeights, but each is a separate array,
                // so changing one set leaves the others as they are.
                return new float[] { 1f, 5f, 10f };
            }
        }

        public static float[] EraserWeights
        {
            get
            {
                // Same values as ErasingWeights, kept separately; keep both in step if the eraser
                // sizes should match.
                return new float[] { 10f, 30f, 60f };
            }
        }

        /// <summary>
        /// html加载超时时间
        /// </summary>
        public static int HtmlTimeout
        {
            get { return 60; }
        }

        /// <summary>
        /// 橡皮宽度
        /// </summary>
        public static float[] ErasingWeights
        {
            get
            {
                return new float[] { 10f, 30f, 60f };
            }
        }

        /// <summary>
        /// 画笔宽度
        /// </summary>
        public static float[] InkingWeights
        {
            get
            {
                return new float[] { 1f, 5f, 10f };
            }
        }

        /// <summary>
        /// 批注笔画宽度
        /// </summary>
        public static float[] MarkingWeights
        {
            get
            {
                return new float[] { 1f, 5f, 10f };
            }
        }

        /// <summary>
        /// 最小移动距离
        /// </summary>
        public static int MinDistance
        {
            get { return 10; }
        }

        /// <summary>
        /// 合理压缩后试题大小
        /// </summary>
        public static float FitRatio
        {
            get { return 0.7f; }
        }

        /// <summary>
        /// 题库版本号
        /// </summary>
        public static string DatabaseVersion
        {
            get { return "1.0"; }
        }

        #region 课堂
        /// <summary>
        /// 整体(录制)宽度
        /// </summary>
        public static int WholeWidth
        {
            // Resolves through RecorderWidth: 1123 + 17 = 1140.
            get { return RecorderWidth; }
        }

        /// <summary>
        /// 整体(录制)高度
        /// </summary>
        public static int WholeHeight
        {
            // Resolves through RecorderHeight: 630 + 72 = 702.
            get { return RecorderHeight; }
        }

        /// <summary>
        /// 公用录制界面宽度
        /// </summary>
        public static int RecorderWidth
        {
            // Derived from WhiteboardWidth, so changing the whiteboard size also moves the
            // recorder and whole sizes.
            get { return WhiteboardWidth + 17; }
        }

        /// <summary>
        /// 公用录制界面高度
        /// </summary>
        public static int RecorderHeight
        {
            get { return WhiteboardHeight + 72; }
        }

        /// <summary>
        /// 标准白板宽度
        /// </summary>
        public static int WhiteboardWidth
        {
            get { return 1123; }
        }

        /// <summary>
        /// 标准白板高度
        /// </summary>
        public static int WhiteboardHeight
        {
            get { return 630; }
        }

        /// <summary>
        /// 试卷批注编辑器标准白板宽度
        /// </summary>
        public static int AnnotationWhiteboardWidth
        {
            // The two 989 × 556 pairs keep roughly the 1123 × 630 whiteboard's ratio, about 1.78.
            get { return 989; }
        }

        /// <summary>
        /// 试卷批注编辑器标准白板高度
        /// </summary>
        public static int AnnotationWhiteboardHeight
        {
            get { return 556; }
        }

        /// <summary>
        /// 活动解题的标准白板宽度
        /// </summary>
        public static int AcivityExplainWhiteboardWidth
        {
            get { return 989; }
        }

        /// <summary>
        /// 活动解题的标准白板高度
        /// </summary>
        public static int AcivityExplainWhiteboardHeight
        {
            get { return 556; }
        }

        /// <summary>
        /// 试卷组合答案的标准白板宽度
        /// </summary>
        public static int AnswerWhiteboardWidth
        {
            get { return 535; }
        }

        /// <summary>
        /// 试卷组合答案的标准白板高度
        /// </summary>
        public static int AnswerWhiteboardHeight
        {
            get { return 654; }
        }

        /// <summary>
        /// 电话短信验证码发送间隔
        /// </summary>
        public static int PhoneCodeInterval
        {
            get
            {
                return 60;
            }
        }

        /// <summary>
        /// 白板刷新多少次进行一次清理
        /// </summary>
        public static int FlushWhitboardByVisualCount
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// 白板图元线粗
        /// </summary>
        public static float WhiteboardShapeThickness
        {
            get { return 1f; }
        }

        /// <summary>
        /// 系统白板一页最多呈现多少系统底图
        /// </summary>
        public static int OnePageSystemBoardCount
        {
            get { return 8; }
        }


        /// <summary>
        /// 系统白板一页最多呈现多少纯色底图
        /// </summary>
        public static int OnePageSolidColorBoardCount
        {
            get { return 4; }
        }

        /// <summary>
        /// 系统模板一页最多呈现多少系统模板
        /// </summary>
        public static int OnePageSystemTemplateCount
        {
            get { return 8; }
        }


        /// <summary>
        /// 用户模板一页最多呈现多少用户模板
        /// </summary>
        public static int OnePageUserTemplateCount
        {
            get { return 4; }
        }
        

        /// <summary>
        /// 画笔颜色集合 -- 6种 -- 黑色,白色,红色,蓝色,绿色,黄色
        /// </summary>
        public static DradarelRGB24[] PenColors
        {
            get
            {
                // Built fresh on each read. The order is black, white, red, blue, green, yellow,
                // and any index into this array depends on it.
                DradarelRGB24[] colors = {
                                        new DradarelRGB24 { r = 0,   g = 0,   b = 0}, 
                                        new DradarelRGB24 { r = 255, g = 255, b = 255}, 
                                        new DradarelRGB24 { r = 255, g = 0,   b = 0}, 
                                        new DradarelRGB24 { r = 0,   g = 0,   b = 255},
                                        new DradarelRGB24 { r = 0,   g = 255, b = 0},
                                        new DradarelRGB24 { r = 255, g = 255, b = 0},
                                    };
                return colors;
            }
        }

        /// <summary>
        /// 异常退出备份文件恢复提示语
        /// </summary>
        public static string AutoSaveNotifyMsg
        {
            get { return "上次异常退出，是否从自动保存的临时文件恢复？（该操作不可撤消）"; }
        }
        #endregion

        #region 标签

        /// <summary>
        /// 空标签文本
        /// </summary>
        public static string NullTagStr { get { return "无"; } }
        #endregion

        #region 官方网站
        /// <summary>
        /// 资源网官方网站
        /// </summary>
        public static string OfficialWebsite
        { get { return "http://portal.example/"; } }
        #endregion

        #region 网易云信
        /// <summary>
        /// 网易云信的app key
        /// </summary>
        public static string NeAppKey { get { return "YOUR_NIM_APP_KEY"; } }
        #endregion

        /// <summary>
        /// 获取用户协议
        /// </summary>
        /// <returns>用户协议内容</returns>
        public static string GetUserAgreement()
        {
            // A missing file and a failed read both give an empty string, so callers cannot tell
            // them apart. Only read failures are logged.
            var path = BaseDirectoryPath + "用户协议.txt";
            // This check only narrows the window. A file removed or locked after it still ends in
            // the catch below.
            if (!File.Exists(path))
            {
                return String.Empty;
            }

            try
            {
                // On .NET Framework, Encoding.Default is the system ANSI code page, so the file
                // must be saved in that code page to show correctly.
                var agreement = File.ReadAllText(path, Encoding.Default);
                return agreement;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                return String.Empty;
            }
        }

        /// <summary>
        /// 切换到学习端
        /// </summary>
        public static string RoleToStudentStr
        {
            get
            {
                return "切换到学习端";
            }
        }

        /// <summary>
        /// 切换到授课端
        /// </summary>
        public static string RoleToTeacherStr
        {
            get
            {
                return "切换到授课端";
            }
        }

        /// <summary>
        /// 用户验证审核提示
        /// </summary>
        public static string AuthenticatingPrompt
        {
            get
            {
                // The leading spaces are part of the displayed text.
                return "      您的验证信息正在审核中，请耐心等待。";
            }
        }

        /// <summary>
        /// 用户验证审核提示
        /// </summary>
        public static string UnauthenticatedPrompt
        {
            get
            {
                return "      您的账号还未通过验证，通过简短的验证环节，便能开通班级！";
            }
        }

        /// <summary>
        /// 用户协议
        /// </summary>
        public static string UserProtocol
        {
            get
            {
                return "http://portal.example/pages/GnuGpl.aspx";
            }
        }

        public static string ShareUploadPrompt
        {
            get { return "分享本地课件需要先将课件上传到云，是否确定上传?"; }
        }
        /// <summary>
        /// 班级群聊无法发送消息
        /// </summary>
        public static string NoPermissionHint
        {
            get { return "与该用户的交流权限已关闭，不能发送消息！"; }
        }

        /// <summary>
        /// 开始录制时启动音频失败
        /// </summary>
        public static string RecorderAudioCaptureFailed
        {
            get { return "启动音频采集失败，请检查设备是否正常。"; }
        }

        /// <summary>
        /// 要先加入班级弹出提示框
        /// </summary>
        public static string FirstJoinClassNotifyText
        {
            get { return "你还没有加入班级，请点击加入班级。"; }
        }


        #region 题目路径和图片定义
        /// <summary>
        /// These URL fields come before the image fields that read them, as initialization order
        /// requires.
        /// </summary>
        public static readonly string ObjectiveQuestionPictureUrl = BaseDirectoryPath + "images\\ui\\studcnt_class_keguanti.png"; //客观题图片url
        public static readonly string SubjectiveQuestionPictureUrl = BaseDirectoryPath + "images\\ui\\studcnt_class_zuguanti.png";//主观题图片url
        public static readonly string SurveyQuestionPictureUrl = BaseDirectoryPath + "images\\ui\\studcnt_class_diaochati.png"; //调查题图片url
        public static readonly string VoteQuestionPictureUrl = BaseDirectoryPath + "images\\ui\\studcnt_class_weidati.png";//投票题图片url
        public static readonly string ListenQuestionPictureUrl = BaseDirectoryPath + "images\\ui\\studcnt_class_tingliti.png";//听力题图片url
        public static readonly string ComprehensiveQuestionPictureUrl = BaseDirectoryPath + "images\\ui\\studcnt_class_zongheti.png";//综合题图片URL

        public static readonly BitmapImage ObjectiveQuestionImage = BitmapLoader.CreateNoPosition(ObjectiveQuestionPictureUrl, UriKind.Absolute);              //客观题图片(显示到浏览器xaml端)
        public static readonly BitmapImage SubjectiveQuestionImage = BitmapLoader.CreateNoPosition(SubjectiveQuestionPictureUrl, UriKind.Absolute);            //主观题图片(显示到浏览器xaml端)
        public static readonly BitmapImage SurveyQuestionImage = BitmapLoader.CreateNoPosition(SurveyQuestionPictureUrl, UriKind.Absolute);                    //调查题图片(显示到浏览器xaml端)
        public static readonly BitmapImage VoteQuestionImage = BitmapLoader.CreateNoPosition(VoteQuestionPictureUrl, UriKind.Absolute);                        //投票题图片(显示到浏览器xaml端)
        public static readonly BitmapImage ListenQuestionImage = BitmapLoader.CreateNoPosition(ListenQuestionPictureUrl, UriKind.Absolute);                        //听力题图片(显示到浏览器xaml端)
        public static readonly BitmapImage ComprehensiveQuestionImage = BitmapLoader.CreateNoPosition(ComprehensiveQuestionPictureUrl, UriKind.Absolute);        //综合题图片(显示到浏览器xaml端)

        public static readonly string CuotiPictureUrl = BaseDirectoryPath + "images\\ui\\studcnt_class_cuoti.png";                           //错题图片url
        public static readonly string WeidatiPictureUrl = BaseDirectoryPath + "images\\ui\\studcnt_class_weidati.png";                           //未答题图片url

        public static readonly BitmapImage WrongQuestionImage = BitmapLoader.CreateNoPosition(CuotiPictureUrl, UriKind.Absolute);                                 //错题图片url(显示到浏览器xaml端)
        public static readonly BitmapImage NoAnswerQuestionImage = BitmapLoader.CreateNoPosition(WeidatiPictureUrl, UriKind.Absolute);                           //未答题图片url(显示到浏览器xaml端)
        #endregion

        #region 播放器激光笔路径和笔刷定义
        public static readonly string ArrowPictureUrl = BaseDirectoryPath + "images\\ui\\arrow.png";                                                     //鼠标默认 图片url
        public static readonly string LaserPointerPictureUrl = BaseDirectoryPath + "images\\ui\\laserpointer_red.png";                          //激光笔红色图片路径
        #endregion


    }
}
