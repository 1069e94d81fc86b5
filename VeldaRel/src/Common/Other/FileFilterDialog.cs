/*
 * Shows open and save file pickers with preset titles and filters, and returns the chosen path, or
 * an empty string when the user cancels. Each public method only supplies defaults and calls Open
 * or SaveAs. Those two choose between the Microsoft.Win32 dialogs and a separate OpenDialogView
 * window, depending on FunConst.Islocked. The Win32 dialogs take the pipe-delimited filter string
 * unchanged, while the alternate window gets the list built by FilterToStrings. Both paths block
 * the caller until the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Gat.Controls;
using Microsoft.Win32;

namespace VeldaRel.Common.Other
{
    public class FileFilterDialog
    {
        private static IList<string> FilterToStrings(string filter)
        {
            // Filter strings alternate a description and a pattern, so only the odd indexes are
            // read. For "Images|*.jpg;*.png|JPEG|*.jpg" the result is [".jpg;.png", ".jpg"]. A
            // pattern of exactly *.* becomes an empty entry.
            var filterArray = filter.Split('|');
            var filters = new List<string>();
            for (int i = 1; i < filterArray.Length; i += 2)
            {
                var types = filterArray[i].Split(';');
                if (filterArray[i].Equals("*.*"))
                {
                    filters.Add("");
                    continue;
                }

                // Only the asterisks are removed, which leaves extensions such as .jpg. A trailing
                // ";" leaves an empty item, so "*.wav;*.mp3;" becomes ".wav;.mp3;".
                var conditions = types.Select(t => t.Replace("*", ""));
                filters.Add(string.Join(";", conditions));

            }

            return filters;
        }

        private static string OpenByDialog(string title, string filter)
        {
            // FilterIndex 1 selects the first description and pattern pair. RestoreDirectory puts
            // the current directory back after the dialog closes.
            var openFileDialog = new OpenFileDialog
            {
                Title = title,
                Filter = filter,
                FileName = string.Empty,
                FilterIndex = 1,
                RestoreDirectory = true
            };
            var flag = openFileDialog.ShowDialog();
            const bool suc = true;
            // ShowDialog returns a nullable bool. Comparing it with true maps both false and null
            // to an empty string.
            return flag == suc ? openFileDialog.FileName : string.Empty;
        }

        /// <summary>
        /// When no name is passed, the save dialog is pre-filled with 未命名.
        /// </summary>
        private static string SaveAsByDialog(string title, string filter, string defaultName = "未命名")
        {
            var saveDialog = new SaveFileDialog()
            {
                Title = title, Filter = filter, FileName = defaultName, FilterIndex = 1, RestoreDirectory = true
            };
            var flag = saveDialog.ShowDialog();
            const bool suc = true;
            return flag == suc ? saveDialog.FileName : string.Empty;
        }

        /// <summary>
        /// 打开选择图片文件窗口(带gif图片)
        /// </summary>
        /// <param name="title"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static string OpenPictureWithGif(string title = "选择图片", string filter = "图片文件|*.jpg;*.bmp;*.png;*.gif|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png|gif文件|*.gif")
        {
            var path = Open(title, filter);
            return path;
        }

        /// <summary>
        /// 判断桌面管理环境
        /// </summary>
        /// <param name="title"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private static string Open(string title, string filter)
        {
            // Islocked scans the whole process list on every call, so each dialog pays that cost
            // first. A true result sends the request to the alternate window.
            if (FunConst.Islocked())
            {
                var path = OpenByOtherFileDialog(title, FilterToStrings(filter));
                return path;
            }
            else
            {
                var path = OpenByDialog(title, filter);
                return path;
            }
        }

        private static string SaveAs(string title, string filter, string defaultName = "未命名")
        {
            if (FunConst.Islocked())
            {
                var path = SaveAsByOtherFileDialog(title, FilterToStrings(filter));
                return path;
            }
            else
            {
                var path = SaveAsByDialog(title, filter, defaultName);
                return path;
            }
        }

        public static string OpenPicture(string title = "选择图片", string filter = "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png")
        {
            var path = Open(title, filter);
            return path;
        }

        /// <summary>
        /// Unlike OpenPicture, this filter also accepts .jpeg and leaves out .bmp.
        /// </summary>
        public static string OpenAuthPicture(string title = "选择图片", string filter = "图片文件|*.jpg;*.jpeg;*.png|jpg文件|*.jpg|jpeg文件|*.jpeg|png文件|*.png")
        {
            var path = Open(title, filter);
            return path;
        }

        public static string OpenPpt(string title = "选择PPT", string filter = "PPT文件|*.ppt;*.pptx")
        {
            var path = Open(title, filter);
            return path;
        }

        /// <summary>
        /// In the alternate window, *.* becomes an empty filter entry.
        /// </summary>
        public static string OpenPlan(string title = "选择学案", string filter = "所有文件|*.*")
        {
            var path = Open(title, filter);
            return path;
        }

        public static string OpenDesign(string title = "选择教学设计",
            string filter = "所有文件|*.*")
        {
            var path = Open(title, filter);
            return path;
        }

        /// <summary>
        /// The trailing ";" in this default filter leaves one empty extension at the end after
        /// FilterToStrings.
        /// </summary>
        public static string ImortVideo(string title = "导入视频",
            string filter =
                "视频文件|" +
                "*.m3u8;*.asf;*.wmv;*.avi;*.flv;*.mkv;*.mov;" +
                "*.mp4;*.3gp;*.mgp;*.ts;*.mpg;*.mpeg;"
            )
        {
            var path = Open(title, filter);
            return path;
        }

        /// <summary>
        /// defaultName pre-fills only the Win32 save dialog. SaveAsByOtherFileDialog takes no
        /// default name.
        /// </summary>
        public static string ExportAttatchmentFile(string defaultName, string title = "保存", string filter = "所有文件|*.*")
        {
            var path = SaveAs(title, filter, defaultName);
            return path;
        }

        public static string ExportGeneralVideo(string defaultName, string title = "保存", string filter = "视频文件|*.mp4")
        {
            var path = SaveAs(title, filter, defaultName);
            return path;
        }

        /// <summary>
        /// No default name is passed here, so the Win32 dialog falls back to 未命名.
        /// </summary>
        public static string ExportTemplate(string title = "导出模板", string filter = "模板文件|*.wtl")
        {
            var path = SaveAs(title, filter);
            return path;
        }

        public static string ImportTemplate(string title = "导入模板", string filter = "模板文件|*.wtl")
        {
            var path = Open(title, filter);
            return path;
        }

        public static string OpenMusicFile(string title = "选择音乐文件", string filter = "音乐文件|*.wav;*.mp3;*.wma;")
        {
            var path = Open(title, filter);
            return path;
        }

        #region 通用桌面文件窗口交互

        private static string OpenByOtherFileDialog(string title, IList<string> filters)
        {
            // The view model comes from the view's DataContext, so the view must be created before
            // it can be configured.
            var filterView = new OpenDialogView();
            var filterVm = (OpenDialogViewModel)filterView.DataContext;
            var filterObs = new ObservableCollection<string>();
            foreach (var filter in filters)
            {
                filterObs.Add(filter);
            }

            #region 设置打开参数

            filterVm.FileFilterExtensions = filterObs;
            // The filter string must contain at least one pattern, so that index 0 exists here.
            filterVm.SelectedFileFilterExtension = filterObs[0];
            // DateFormat is assigned twice, and the later value "yy_MM_dd HH:mm:ss" is the one in
            // effect when Show runs.
            filterVm.DateFormat = OpenDialogViewModelBase.ISO8601_DateFormat;
            filterVm.OpenText = "打开";
            filterVm.CancelText = "取消";
            filterVm.Caption = title;
            filterVm.DateFormat = "yy_MM_dd HH:mm:ss";
            filterVm.DateText = "修改时间";
            filterVm.FileFilterText = "筛选条件";
            filterVm.FileNameText = "文件路径";
            filterVm.NameText = "文件名";
            filterVm.SaveText = "保存";
            filterVm.SizeText = "大小";
            filterVm.TypeText = "类型";
            filterVm.IsDirectoryChooser = false;
            // The window is owned by the application's main window and centred on screen.
            filterVm.Owner = Application.Current.MainWindow;
            filterVm.StartupLocation = WindowStartupLocation.CenterScreen;
            #endregion

            //方法同步阻塞直到窗口被关闭
            var flag = filterVm.Show();

            const bool suc = true;
            // Show returns true only for a confirmed choice. Any other result gives an empty
            // string.
            return flag == suc ? filterVm.SelectedFilePath : string.Empty;
        }

        private static string SaveAsByOtherFileDialog(string title, IList<string> filters)
        {
            var filterView = new OpenDialogView();
            var filterVm = (OpenDialogViewModel)filterView.DataContext;
            var filterObs = new ObservableCollection<string>();
            foreach (var filter in filters)
            {
                filterObs.Add(filter);
            }

            #region 设置打开参数

            filterVm.FileFilterExtensions = filterObs;
            filterVm.SelectedFileFilterExtension = filterObs[0];
            filterVm.DateFormat = OpenDialogViewModelBase.ISO8601_DateFormat;
            filterVm.OpenText = "打开";
            filterVm.CancelText = "取消";
            filterVm.Caption = title;
            filterVm.DateFormat = "yy_MM_dd HH:mm:ss";
            filterVm.DateText = "修改时间";
            filterVm.FileFilterText = "筛选条件";
            filterVm.FileNameText = "文件路径";
            filterVm.NameText = "文件名";
            filterVm.SaveText = "保存";
            filterVm.SizeText = "大小";
            filterVm.TypeText = "类型";
            // This is the only setting that differs from OpenByOtherFileDialog: it switches the
            // same view into save mode.
            filterVm.IsSaveDialog = true;
            filterVm.IsDirectoryChooser = false;
            filterVm.Owner = Application.Current.MainWindow;
            filterVm.StartupLocation = WindowStartupLocation.CenterScreen;
            

            #endregion

            //方法同步阻塞直到窗口被关闭
            var flag = filterVm.Show();

            const bool suc = true;
            return flag == suc ? filterVm.SelectedFilePath : string.Empty;
        }

        #endregion
    }
}
