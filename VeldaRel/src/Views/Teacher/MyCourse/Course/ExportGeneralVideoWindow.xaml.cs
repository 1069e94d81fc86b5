/*
 * Runs a course-to-MP4 export inside a modal dialog and shows its progress and outcome. Show fills
 * in the target file, its directory and name, and the course, sets the progress to 1% and shows
 * the progress panel. On the first Loaded event, the export starts on the shared
 * DradarelCourseExportor instance with both handlers subscribed. Progress events update the bar
 * and the percentage text. The completion event, or a nonzero start code, unsubscribes both
 * handlers, switches to the result panel and turns the cancel button into a close button, whose
 * caption OnCancel then reads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Bridger.Course;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Teacher.MyCourse.Course
{
    /// <summary>
    /// ExportGeneralVideoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExportGeneralVideoWindow
    {
        public ExportGeneralVideoWindow()
        {
            InitializeComponent();
            Loaded += DowloadPlanDesignWindow_Loaded;
        }

        /// <summary>
        /// Makes sure the export is started only once, even if Loaded is raised again.
        /// </summary>
        private bool _loaded;
        private void DowloadPlanDesignWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                EcportVideo();
                _loaded = true;
            }
        }

        private string _file;
        private string _path;
        private string _fileName;
        /// <summary>
        /// Filled in by ExportToMp4 through ref; OnCancel uses it to cancel this particular export.
        /// </summary>
        private int _taskId;
        private DradarelCourse _course;

        private void EcportVideo()
        {
            var exportor = DradarelCourseExportor.Instance();
            exportor.CourseExportorProgessChanged += Exportor_CourseExportorProgessChanged;
            exportor.CourseExportorExportCompleted += Exportor_CourseExportorExportCompleted;
            // The handlers are attached before the call so events for this task reach the window.
            // A nonzero return is treated as failure, so they are detached again and the result
            // panel shows the code.
            int res = exportor.ExportToMp4(_course, _file, ref _taskId, DradarelCourseExportMp4Profile.Mp4Profile854X480800Kbps);
            if (res != 0)
            {
                exportor.CourseExportorProgessChanged -= Exportor_CourseExportorProgessChanged;
                exportor.CourseExportorExportCompleted -= Exportor_CourseExportorExportCompleted;
                CompleteTextBlock.Text = "导出视频失败,错误码:" + res;
                UpdateLayout(1);
                OpenDirectoryGrid.Visibility = Visibility.Collapsed;
                CancelButton.Content = "关闭";
            }
        }

        private void Exportor_CourseExportorProgessChanged(int taskId, float progress)
        {
            // "P0" multiplies by 100 and rounds to a whole percent in the current culture, so
            // 0.456f is shown as about 46%.
            ProgressTextBlock.Text = progress.ToString("P0");
            ProgressBar.Value = progress;
        }

        private void Exportor_CourseExportorExportCompleted(int taskid, bool suc, string errorDescription)
        {
            // Both branches detach the handlers, so the shared exporter stops calling into this
            // window once the task has finished.
            if (suc)
            {
                DradarelCourseExportor successExportor = DradarelCourseExportor.Instance();
                successExportor.CourseExportorProgessChanged -= Exportor_CourseExportorProgessChanged;
                successExportor.CourseExportorExportCompleted -= Exportor_CourseExportorExportCompleted;
                // On success, a non-blank errorDescription replaces the default "exported" message
                // but still points the user to the directory.
                CompleteTextBlock.Text = String.IsNullOrWhiteSpace(errorDescription) ? _fileName + "导出成功，请到" + _path + "查看。" : errorDescription + "\r\n请到" + _path + "查看。";
                UpdateLayout(1);
            }
            else
            {
                DradarelCourseExportor exportor = DradarelCourseExportor.Instance();
                exportor.CourseExportorProgessChanged -= Exportor_CourseExportorProgessChanged;
                exportor.CourseExportorExportCompleted -= Exportor_CourseExportorExportCompleted;
                CompleteTextBlock.Text = string.Format("导出失败，原因:{0}", errorDescription);
                UpdateLayout(1);
                OpenDirectoryGrid.Visibility = Visibility.Collapsed;
            }
            // After this caption change, OnCancel closes the window instead of cancelling the
            // task.
            CancelButton.Content = "关闭";
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private int _downloadCount = -1;
        public static int Show(DradarelCourse course, string file)
        {
            try
            {
                var window = new ExportGeneralVideoWindow
                {
                    Owner = Application.Current.MainWindow,
                    _file = file,
                    _path = Path.GetDirectoryName(file),
                    _fileName = Path.GetFileName(file),
                    _course = course
                };
                // With "P0", 0.01f is shown as 1%, so the dialog opens with a small nonzero
                // progress value.
                var p = 0.01f;
                window.ProgressTextBlock.Text = p.ToString("P0");
                window.ProgressBar.Value = p;
                window.UpdateLayout(0);
                window.ShowDialog();
                // Returns _downloadCount, whose initial value of -1 matches what the exception
                // path returns.
                return window._downloadCount;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return -1;
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // The caption tells the phase apart: while it still reads "取消" the export is running
            // and is cancelled by task id; once it has changed, the click just closes the window.
            if ((string) CancelButton.Content == "取消")
            {
                DradarelCourseExportor exportor = DradarelCourseExportor.Instance();
                exportor.Cancel(_taskId);
            }
            else
                Close();
        }

        /// <summary>
        /// Step 0 shows the progress panel and step 1 the result panel; any other value leaves both
        /// unchanged.
        /// </summary>
        private void UpdateLayout(int step)
        {
            switch (step)
            {
                case 0:
                    DownloadGrid.Visibility = Visibility.Visible;
                    OpenGrid.Visibility = Visibility.Collapsed;
                    break;
                case 1:
                    DownloadGrid.Visibility = Visibility.Collapsed;
                    OpenGrid.Visibility = Visibility.Visible;
                    break;
            }

        }

        private void OpenDirectory(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the locked state is reported, the user is told to open the folder another
                // way. The early return skips Close, so the window stays open.
                if (FunConst.Islocked())
                {
                    Toaster.Toast("当前处于被管控状态，请使用其他方式打开");
                    return;
                }
                // Explorer's "/select," argument opens the containing folder with the file
                // highlighted; the path is quoted so spaces in it survive.
                string dir = string.Format("/select,\"{0}\"", _file);
                Process.Start("explorer.exe ", dir);
            }
            catch (Exception exception)
            {
                LogHelper.WriteException(exception);
            }
            // Runs even when starting Explorer throws, because the exception is only logged.
            Close();
        }
    }

    public class TagResult
    {
        public bool Suc;
        public string Tag;
    }
}
