/*
 * Modal dialog that wipes the app's local stores. The static Show opens it over the main window.
 * The clear button queues one dispatcher callback that clears the image cache and then calls
 * RemoveAll on the temp, cache and answer course managers, the marking, extension-info and
 * question-library managers, and the general file manager. The callback folds their result codes
 * into one success flag, toasts the outcome and closes the dialog. Cancel just closes it.
 */
using System;
using System.Windows;
using VeldaRel.Bridger;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Utils.ImageLoad;

namespace VeldaRel.Views.Common.More
{
    /// <summary>
    /// ClearCacheWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ClearCacheWindow
    {
        public ClearCacheWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the dialog modally and blocks until it closes; any exception while creating or
        /// showing it is toasted with its message and logged rather than thrown to the caller.
        /// </summary>
        public static void Show()
        {
            try
            {
                var w = new ClearCacheWindow
                {
                    Owner = Application.Current.MainWindow
                };
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message, null, false, 0, 0,
                    System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                LogHelper.WriteException(ex);
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnClear(object sender, RoutedEventArgs e)
        {
            // Starts true and is set false by any RemoveAll that does not return Success, so one
            // failing store makes the whole result a failure while the remaining stores are still
            // cleared.
            bool ret = true;
            try
            {
                // The work is queued at Normal priority instead of running inline, so the click
                // handler returns first; the surrounding try covers only the queuing, and
                // exceptions thrown inside the callback are raised later on the dispatcher, not
                // caught here.
                Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                        () =>
                        {
                            // The image cache clear below returns no code, so it never affects
                            // ret.
                            ShowWaiting(true);

                            // Image
                            ImageManager.Clear();

                            // Temp
                            if (App.TempDradarelCourseManager().RemoveAll() != DradarelResultCode.Success)
                            {
                                ret = false;
                            }

                            // Cache
                            if (App.CacheDradarelCourseManager().RemoveAll() != DradarelResultCode.Success)
                            {
                                ret = false;
                            }

                            // Answer
                            if (App.AnswerPackageManager().RemoveAll() != DradarelResultCode.Success)
                            {
                                ret = false;
                            }

                            // Marking
                            if (DradarelMarkingPackageManager.Instance().RemoveAll() != DradarelResultCode.Success)
                            {
                                ret = false;
                            }

                            // Extention
                            if (DradarelCourseExtInfoManager.Instance().RemoveAll() != DradarelResultCode.Success)
                            {
                                ret = false;
                            }
                            // The question library is reached through the cache course manager
                            // rather than as a manager of its own.
                            var qm = App.CacheDradarelCourseManager().QuestionLibrary();
                            // When there is no question library there is nothing to remove, and
                            // ret is left as it was.
                            if (qm != null)
                            {
                                if (qm.RemoveAll() != DradarelResultCode.Success)
                                {
                                    ret = false;
                                }
                            }

                            if (DradarelGeneralFileManager.Instance().RemoveAll() != DradarelResultCode.Success)
                            {
                                ret = false;
                            }

                            // The toast reports the combined flag; the overlay is hidden and the
                            // dialog closed whether or not any step failed.
                            Toaster.Toast(ret ? "清除缓存成功。" : "清除缓存失败。", 
                                null, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                            ShowWaiting(false);
                            Close();
                        }
                        ));
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                ret = false;
            }
        }

        private void ShowWaiting(bool visible)
        {
            Waiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
