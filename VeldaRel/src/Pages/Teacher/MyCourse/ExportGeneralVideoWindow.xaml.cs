/*
 * Exports a course to an MP4 file through the shared exporter singleton in a modal window that
 * shows progress and then the result. Show stores the target path, course and file names, primes
 * the display at one percent and opens the dialog. The first Loaded event subscribes to the
 * exporter's progress and completion events and starts the export, keeping the returned task id.
 * Completion switches to the result panel and changes the button caption, and that caption then
 * decides whether the button cancels the task or closes the window. OnClosed detaches the
 * handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using VeldaRel.Common;
using VeldaRel.Bridger;
using System.IO;
using System.Diagnostics;
using VeldaRel.Log;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    /// <summary>
    /// ExportGeneralVideoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExportGeneralVideoWindow : Window
    {
        #region ATTRIBUTE

        /// <summary>
        /// Keeps the export from starting a second time if Loaded fires again.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Show returns this value after the dialog closes.
        /// </summary>
        private int _downloadCount = -1;
        private string _file;

        private string _path;
        private string _fileName;
        /// <summary>
        /// Filled by ExportToMp4 through ref and later passed to Cancel.
        /// </summary>
        private int _taskId;
        private DradarelCourse _course;

        #endregion ATTRIBUTE

        #region CONSTRUCTOR
        public ExportGeneralVideoWindow()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(DowloadPlanDesignWindow_Loaded);
        }

        private void DowloadPlanDesignWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                DradarelCourseExportor exportor = DradarelCourseExportor.Instance();

                // Handlers are attached before the export starts so that events raised during the
                // call reach this window.
                exportor.CourseExportorProgessChanged += new CourseExportorProgessChangedEventHandle(Exportor_CourseExportorProgessChanged);
                exportor.CourseExportorExportCompleted += new DradarelCourseExportor.CourseExportorExportCompletedEventHandle(Exportor_CourseExportorExportCompleted);	                
                // A nonzero code means the export did not start, so the window jumps straight to
                // the result panel without the open-directory option.
                int err = exportor.ExportToMp4(_course, _file, ref _taskId, DradarelCourseExportMP4Profile.MP4Profile854x480_800kbps);
                if (err != 0)
                {
                    CompleteTextBlock.Text = "导出视频失败,错误码:" + err;
                    UpdateLayout(1);
                    OpenDirectoryGrid.Visibility = Visibility.Collapsed;
                    CancelButton.Content = "关闭";
                }
                _loaded = true;
            }
        }

        void Exportor_CourseExportorProgessChanged(int taskId, float progress)
        {
            // Progress is treated as a fraction; "P0" renders 0.456 as about 46% with no decimals.
            ProgressTextBlock.Text = progress.ToString("P0");
            ProgressBar.Value = progress;
        }

        void Exportor_CourseExportorExportCompleted(int taskid, bool suc, string errorDescription)
        {
            // On success, any description the exporter supplies replaces the standard message, but
            // the directory hint is still appended.
            if (suc)
            {
                if (string.IsNullOrWhiteSpace(errorDescription))
                {
                    CompleteTextBlock.Text = _fileName + "导出成功，请到" + _path + "查看。";
                }
                else
                {
                    CompleteTextBlock.Text = errorDescription + "\r\n请到" + _path + "查看。";
                }

                UpdateLayout(1);
            }
            else
            {
                DradarelCourseExportor exportor = DradarelCourseExportor.Instance();
                // A new delegate for the same method and target compares equal, so this removes
                // the earlier subscription.
                exportor.CourseExportorProgessChanged -= new CourseExportorProgessChangedEventHandle(Exportor_CourseExportorProgessChanged);
                exportor.CourseExportorExportCompleted -= new DradarelCourseExportor.CourseExportorExportCompletedEventHandle(Exportor_CourseExportorExportCompleted);	

                CompleteTextBlock.Text = string.Format("导出失败，原因:{0}", errorDescription);
                UpdateLayout(1);
                OpenDirectoryGrid.Visibility = Visibility.Collapsed;
            }

            // From here on, the caption no longer equals the cancel text, so OnCancel closes the
            // window instead of cancelling.
            CancelButton.Content = "关闭";
        }
        #endregion CONSTRUCTOR

        #region METHOD

        /// <summary>
        /// 鼠标按下-激发窗体推拽
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }


        /// <summary>
        /// 显示导出视频窗体
        /// </summary>
        public static int Show(DradarelCourse course, string file)
        {
            try
            {
                ExportGeneralVideoWindow window = new ExportGeneralVideoWindow();
                // Owning the dialog by the main window keeps it tied to that window.
                window.Owner = System.Windows.Application.Current.MainWindow;
                window._file = file;
                window._path = Path.GetDirectoryName(file);
                window._fileName = Path.GetFileName(file);
                window._course = course;

               
                // Shows 1% before the export begins, so the bar is not blank while the dialog
                // opens.
                float progress = 0.01f;
                window.ProgressTextBlock.Text = progress.ToString("P0");
                window.ProgressBar.Value = progress;
                window.UpdateLayout(0);

                // Blocks until the window closes; the export is started from Loaded during this
                // call.
                window.ShowDialog();

                return window._downloadCount;
            }
             catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                // Any exception while building or showing the window is toasted, logged and
                // reported as -1.
                return -1;
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // The button caption acts as state: while it is the cancel text, a task is assumed to
            // be running.
            if ((string)CancelButton.Content == "取消")
            {
                DradarelCourseExportor exportor = DradarelCourseExportor.Instance();
                exportor.Cancel(_taskId);
            }
            else
            {
                Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            DradarelCourseExportor exportor = DradarelCourseExportor.Instance();
            // Runs on every close; removing handlers that were already removed on failure leaves
            // the events unchanged.
            exportor.CourseExportorProgessChanged -= new CourseExportorProgessChangedEventHandle(Exportor_CourseExportorProgessChanged);
            exportor.CourseExportorExportCompleted -= new DradarelCourseExportor.CourseExportorExportCompletedEventHandle(Exportor_CourseExportorExportCompleted);
            base.OnClosed(e);
        }



        /// <summary>
        /// 更新布局，
        /// 0-导出进度界面,
        /// 1-导出结果界面
        /// </summary>
        private void UpdateLayout(int step)
        {
            // Any step other than 0 or 1 leaves both grids as they are.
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
                // When locked, the window stays open so the user can open the file another way.
                if (false == VeldaRel.Common.FunConst.Islocked())
                {
                    // "/select," makes Explorer open the folder with the exported file
                    // highlighted.
                    string explorerArg = string.Format("/select,{0}", _file);
                    Process.Start(@"explorer.exe ", explorerArg);
                }
                else
                {
                    Toaster.Toast("当前处于被管控状态，请使用其他方式打开");
                    return;
                }                
            }
            catch (Exception exc)
            {
                LogHelper.WriteException(exc);
            }
            // Reached after launching Explorer or after a logged failure, but not on the locked
            // path.
            this.Close();
        }
        #endregion METHOD
    }
}
