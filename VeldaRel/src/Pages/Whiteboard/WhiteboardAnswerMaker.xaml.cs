/*
 * Hosts a whiteboard for composing an answer and reports the outcome through WhiteboardAnswer.
 * Config blocks input behind a loading overlay and starts the inner whiteboardControl; the init
 * callback lifts the overlay and loads the stored directory if there is one. Saving goes through
 * SaveWhiteboardDirectory, which creates a directory from the stored guid when none exists and
 * raises WhiteboardAnswer with the result. The exit paths uninitialize the inner control and
 * collapse this view, except Complete when no whiteboard exists.
 */
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Component.Waiting;
using VeldaRel.Views.Common.Record;
using VeldaRel.Views.Common.Whiteboard;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VeldaRel.Pages.Whiteboard
{
    /// <summary>
    /// WhiteboardAnswerMaker.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteboardAnswerMaker : UserControl
    {
        public event WhiteboardAnswerEventHandle WhiteboardAnswer;

        /// <summary>
        /// Raises WhiteboardAnswer with the success flag and, on success, the saved directory; the
        /// failure calls pass null. Does nothing when there are no subscribers.
        /// </summary>
        protected virtual void OnWhiteboardAnswer(bool suc, DradarelWhiteboardDirectory dir)
        {
            if (WhiteboardAnswer != null)
            {
                WhiteboardAnswer(suc,dir);
            }
        }
        /// <summary>
        /// Directory loaded on init and saved into; null until Config supplies one or a save
        /// creates one.
        /// </summary>
        DradarelWhiteboardDirectory _dir;
        /// <summary>
        /// Passed to CreateItem only when a save finds _dir null; may itself be null.
        /// </summary>
        string _dirGuid;
        public WhiteboardAnswerMaker()
        {
            InitializeComponent();                                
        }

        /// <summary>
        /// Ignores the state value and always returns 0: any call tears down the whiteboard and
        /// hides this view without saving.
        /// </summary>
        public int InClassStateChanged(DradarelInClassState state)
        {
            whiteboardControl.Uninitialize();
            Visibility = System.Windows.Visibility.Collapsed;
            return 0;
        }

        /// <summary>
        /// Subscriptions pass straight through, so handlers are attached to the inner
        /// whiteboardControl rather than to this control.
        /// </summary>
        public event Action PhotoRequest
        {
            add { whiteboardControl.PhotoRequest += value; }
            remove { whiteboardControl.PhotoRequest -= value; }
        }
        public event Action<DradarelTextShape, bool, ShapePosition, bool> TextInsertRequest
        {
            add { whiteboardControl.TextInsertRequest += value; }
            remove { whiteboardControl.TextInsertRequest -= value; }
        }

        /// <summary>
        /// Always returns true. The control stays disabled until
        /// WhiteboardControl_OnWhiteboardInited runs.
        /// </summary>
        public bool Config(DradarelWhiteboardDirectory dir, string dirGuid=null)
        {
            LoadingWaiting.Visibility = System.Windows.Visibility.Visible;
            this.IsEnabled = false;
            _dir = dir;            
            _dirGuid = dirGuid;
            whiteboardControl.Visibility = System.Windows.Visibility.Visible;
            whiteboardControl.Config();
            return true;
        }

        /// <summary>
        /// With no whiteboard it returns at once and the view stays visible. Exceptions from saving
        /// or teardown are logged and reported as a failed answer, and the view is collapsed in
        /// both cases.
        /// </summary>
        public void Complete(bool save = false)
        {
            try
            {
                if (whiteboardControl.Whiteboard == null)
                {
                    return;
                }
                if (save)
                {
                    this.SaveWhiteboardDirectory();
                }                
                whiteboardControl.Uninitialize();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                OnWhiteboardAnswer(false, null);
            }            
            Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Disables the whole main window while saving; the finally block re-enables it and hides
        /// the overlay even if the save throws.
        /// </summary>
        private void OnComplete(object sender, RoutedEventArgs e)
        {                       
            LoadingWaiting.Visibility = System.Windows.Visibility.Visible;
            Application.Current.MainWindow.IsEnabled = false;
            try
            {
                this.SaveWhiteboardDirectory();
                whiteboardControl.Uninitialize();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                OnWhiteboardAnswer(false, null);
            }
            finally
            {
                Application.Current.MainWindow.IsEnabled = true;
                LoadingWaiting.Visibility = System.Windows.Visibility.Collapsed;
            }
            Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Save returns 0 on success: a result of 0 raises WhiteboardAnswer(true, _dir), while any
        /// other value shows a toast and raises it with false and null. A directory created here
        /// stays in _dir, so a later save reuses it.
        /// </summary>
        private void SaveWhiteboardDirectory()
        {
            if (_dir == null)
            {
                _dir = DradarelWhiteboardDirManager.Instance().CreateItem(_dirGuid);
            }            
            int result = whiteboardControl.Whiteboard.Save(_dir);
            if (result != 0)
            {
                this.ToastMessage("保存作答包失败");                
                OnWhiteboardAnswer(false, null);
            }
            else
            {
                OnWhiteboardAnswer(true, _dir);
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {            
            whiteboardControl.Uninitialize();
            Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Undoes the disabled state set by Config whether or not creation succeeded. A load error
        /// is shown with its code, but the board stays usable.
        /// </summary>
        private void WhiteboardControl_OnWhiteboardInited(bool suc, string msg)
        {
            LoadingWaiting.Visibility = System.Windows.Visibility.Collapsed;
            this.IsEnabled = true;
            if (!suc)
            {
                this.whiteboardControl.Uninitialize();
                this.ToastMessage("白板创建失败。" + msg);                
                return;
            }
            if (this._dir != null)
            {
                int errCode = whiteboardControl.Whiteboard.Load(this._dir);
                if (errCode != 0)
                {
                    this.ToastMessage("加载WhiteboardDirectory失败:。" + errCode);
                }
            }
        }

        private void ToastMessage(string msg)
        {
            Toaster.Toast(this, msg);
        }
    }
}
