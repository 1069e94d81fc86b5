/*
 * Modal window that clears cached data: Show opens it over the main window, and OnClear empties
 * the image cache and several App stores, then toasts one combined result and closes. A non-zero
 * RemoveAll return or an exception marks the clear as failed, and an exception also skips the
 * stores after it.
 */
using System.Windows;
using VeldaRel.Common;
using VeldaRel.ImageLoad;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    public partial class ClearCacheWindow
    {
        public ClearCacheWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any exception while creating or showing the dialog is toasted and logged instead of
        /// reaching the caller; ShowDialog blocks until the window closes.
        /// </summary>
        public static void Show()
        {
            try
            {
                var window = new ClearCacheWindow
                {
                    Owner = Application.Current.MainWindow
                };
                window.ShowDialog();
            }
            catch (System.Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
            }
        }
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void OnClear(object sender, RoutedEventArgs e)
        {
            var result = true;
            ShowWaiting(true);
            try
            {
                ImageLoader.ClearCache();
                // Each store is checked separately, so a non-zero return from one still lets the
                // rest run; result stays true only if every call returns 0.
                if (App.TempDradarelCourseManager().RemoveAll() != 0)
                {
                    result = false;
                }
                if (App.CacheDradarelCourseManager().RemoveAll() != 0)
                {
                    result = false;
                }
                if (App.AnswerPackageManager().RemoveAll() != 0)
                {
                    result = false;
                }
                if (App.MarkingPackageManager().RemoveAll() != 0)
                {
                    result = false;
                }
                if (App.CourseExtInfoManager().RemoveAll() != 0)
                {
                    result = false;
                }

                // The question library comes from the cache course manager and may be null, in
                // which case it is skipped without affecting result.
                var library = App.CacheDradarelCourseManager().QuestionLibrary();
                if (library != null)
                {
                    if (library.RemoveAll() != 0)
                    {
                        result = false;
                    }
                }
                if (App.GeneralFileManager().RemoveAll() != 0)
                {
                    result = false;
                }
            }
            catch (System.Exception exception)
            {
                LogHelper.WriteException(exception);
                result = false;
            }

            // The toast comes after the catch, so it reports failure for both non-zero returns and
            // exceptions.
            Toaster.Toast(result ? "清除缓存成功。" : "清除缓存失败。");

            ShowWaiting(false);
            Close();
        }
        private void ShowWaiting(bool visible)
        {
            Waiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
