/*
 * Builds the folder and file locations the program uses as static properties, none of which caches
 * its value. Most append a named folder with a trailing separator to AppDataPath, which itself
 * comes from the appdata environment variable, so each read of such a property reads the
 * environment again. Others start from the application base directory or from the user's Downloads
 * folder, and a few user fragments are plain relative pieces. AppDataPath also decides what
 * happens when that location cannot be obtained: the process is shut down rather than a path
 * returned.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace VeldaRel.Common.Const
{
    public class SitePathConst
    {
        public static string BaseDirectoryPath => AppDomain.CurrentDomain.BaseDirectory;
        public static string AppDataPath
        {
            get
            {
                try
                {
                    // Recomputed on every read from the appdata variable, with a VeldaRel
                    // subfolder and a trailing backslash.
                    var appPath = Environment.GetEnvironmentVariable("appdata") + @"\VeldaRel\";
                    return appPath;
                }
                catch (Exception ex)
                {
                    // Inside the handler a message box is shown over the main window, the
                    // exception is logged and Environment.Exit(0) ends the process, so no caller
                    // goes on with a missing base path.
                    ExitForMissingAppData(ex);
                }
                return string.Empty;
            }
        }

        // Kept out of the getter so that reading the path never needs the WPF assemblies loaded.
        private static void ExitForMissingAppData(Exception ex)
        {
            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "获取不到Appdata路径");
            Log.LogHelper.WriteException(ex);
            Environment.Exit(0);
        }
        public static string LogPath => AppDataPath + "log\\";

        /// <summary>
        /// Per-user root. The fragments on the next five lines are not joined to any root here;
        /// each carries both a leading and a trailing backslash.
        /// </summary>
        public static string BaseUserPath => AppDataPath + "user\\";
        public static string BaseUserCoursePath => @"\course\";
        public static string BaseUserQuestionLibPath => @"\question_lib\";
        public static string BaseUserStudentActivityPath => @"\student_activity\";
        public static string BaseUserAnswerPackagePath => @"\user_answer_package\";
        public static string BaseActivityManagerPath => @"\activity_manager\";

        public static string GuestCourseManagerPath => AppDataPath + "course\\";

        public static string GuestQuestionManagerPath => AppDataPath + "question_manager\\";

        public static string TempCourseManagerPath => AppDataPath + "temp_course\\";

        public static string TempSaveCourseManagerPath => AppDataPath + "temp_save_course\\";

        public static string TempQuestionManagerPath => AppDataPath + "temp_question_manager\\";

        public static string TempSaveQuestionManagerPath => AppDataPath + "temp_save_question_manager\\";

        public static string CacheCourseManagerPath => AppDataPath + "cache_course\\";

        /// <summary>
        /// Resolves to the same temp_question_manager folder as TempQuestionManagerPath, so both
        /// properties name one directory.
        /// </summary>
        public static string CacheQuestionManagerPath => AppDataPath + "temp_question_manager\\";

        public static string SearchedQuestionPath => AppDataPath + "searched_question_manager\\";

        public static string SearchedCoursePath => AppDataPath + "searched_course_manager\\";

        public static string CacheAnswerFilePath => AppDataPath + "cache_answer\\";

        public static string CourseDownloadPath
        {
            get { return AppDataPath + "download_temp\\"; }
        }

        public static string CacheActivityPath => AppDataPath + "cache_activity\\";

        public static string ExtInfoManagerPath => AppDataPath + "ext_info_manager\\";

        public static string GeneralFileManagerPath => AppDataPath + "general_file_manager\\";

        public static string WhiteboardDirectoryManagerPath => AppDataPath + "whiteboard_directory_manager\\";

        public static string SystemTemplateManagerPath => AppDataPath + "system_template_manager\\";

        public static string UserTemplateManagerPath => AppDataPath + "user_template_manager\\";

        public static string AnswerPackageManagerPath => AppDataPath + "answer_package_manager\\";

        public static string MarkingPackageManagerPath => AppDataPath + "marking_package_manager\\";
        public static string GraphicsDirectoryManagerPath => AppDataPath + "graphics_directory_manager\\";
        /// <summary>
        /// Sits under the application directory rather than AppDataPath, like the board image paths
        /// and HTML paths below.
        /// </summary>
        public static string SystemTemplateResourceZipDirecoty => AppDomain.CurrentDomain.BaseDirectory + "system_template_zip_directory\\";

        /// <summary>
        /// Both board properties return the same folder; the forward slashes after the base
        /// directory's backslashes are accepted by Windows file APIs.
        /// </summary>
        public static string PatternFilePath => AppDomain.CurrentDomain.BaseDirectory + @"Images/board/";
        public static string PatternThumbnailPath => AppDomain.CurrentDomain.BaseDirectory + @"Images/board/";

        public static string MSOfficeFilePath => AppDataPath + @"ms_office_file/";


        public static string ImageRecyclerPath
        {
            get { return AppDataPath + "RecyclerPath/"; }
        }
        public static string CloudDownloaderPath
        {
            get { return AppDataPath + "cloud_download\\"; }
        }

        public static string AuthPhotoImageFilePath
        {
            get { return AppDataPath + "auth_photo\\"; }
        }
        public static string ResourceDownloaderPath
        {
            get
            {
                try
                {
                    var path = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                    // The user folder is found by cutting the roaming path at its last
                    // AppData\Roaming, ignoring case: C:\Users\name\AppData\Roaming becomes
                    // C:\Users\name\ and then C:\Users\name\Downloads\wdwkdownload\. If the marker
                    // is absent, LastIndexOf gives -1 and Substring throws, which lands in the
                    // fallback below.
                    var userDownloadPath = path.Substring(0, path.LastIndexOf(@"AppData\Roaming", StringComparison.CurrentCultureIgnoreCase));
                    userDownloadPath += @"Downloads\wdwkdownload\";
                    return userDownloadPath;
                }
                catch (Exception)
                {
                    // Fallback keeps downloads under AppDataPath instead of the Downloads folder.
                    return AppDataPath + "wdwkdownload\\";
                }
            }
        }

        public static string PlayRecordManagerPath => AppDataPath + "play_record_manager\\";

        public static string PictureCachePath => AppDataPath + "pictures\\";
        public static string PackDirectoryPath => AppDataPath + @"setupdir\";
        /// <summary>
        /// Unlike PackDirectoryPath under AppData, this is the application directory itself.
        /// </summary>
        public static string PackDirectoryPath2 => BaseDirectoryPath;
        public static string AdvertImagePath => AppDataPath + @"advertdir\Image\";


        public static string QuestionHtml => Path.Combine("file:///", AppDomain.CurrentDomain.BaseDirectory, "DradarelQuestionHtml/src/QuestionFrame.html");
        public static string LearnStatHtml => Path.Combine("file:///", AppDomain.CurrentDomain.BaseDirectory, "LearningStatistics/analysisPad.html");
        /// <summary>
        /// This and CefSharpLogPath have no trailing separator, unlike most properties here, so
        /// names must be joined with their own separator.
        /// </summary>
        public static string QuestionHtmlCachePath => AppDomain.CurrentDomain.BaseDirectory + "chromiumcachepath";
        public static string QuestionHtmlImageTempPath => AppDomain.CurrentDomain.BaseDirectory + @"DradarelQuestionHtml\src\temp\";


        public static string CefSharpLogPath => AppDataPath + "ceflog";
        public static string CefSharpLogFile => AppDomain.CurrentDomain.BaseDirectory + @"cefsharplog.txt";

        /// <summary>
        /// The version is part of the file name, so with DatabaseVersion 3 the file is
        /// database\database_3.db under AppDataPath, and a new version points at a new file while
        /// the old one stays on disk.
        /// </summary>
        public static string DatabaseFile => AppDataPath + @"database\database_" + SiteConst.DatabaseVersion + ".db";
        public static string PackName => "VeldaRel Pack.exe";
    }
}
