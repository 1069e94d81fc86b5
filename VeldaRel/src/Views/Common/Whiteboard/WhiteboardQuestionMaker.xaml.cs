/*
 * Hosts a whiteboard editor used to create or edit a question stored in a whiteboard directory.
 * Config stores the directory, shows the loading indicator and disables input, and the
 * whiteboard-initialized handler turns input back on and loads that directory when one was given.
 * Complete saves the board into the stored directory, creating a new one if none was given, hides
 * the control and raises WhiteboardQuestionChanged with it. Cancel tears the whiteboard down
 * without saving.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.Other;
using VeldaRel.Component.Waiting;
using VeldaRel.Views.Common.Notice;

namespace VeldaRel.Views.Common.Whiteboard
{
    public partial class WhiteboardQuestionMaker : UserControl
    {
        /// <summary>
        /// Directory being edited; null until Config passes one or OnComplete creates one, so a
        /// question made from scratch gets a new directory only on completion.
        /// </summary>
        private DradarelWhiteboardDirectory _dir;

        public WhiteboardQuestionMaker()
        {
            InitializeComponent();
        }

        #region EventHandle

        private void OnComplete(object sender, RoutedEventArgs e)
        {
            // With no whiteboard (initialization failed or not finished) nothing is saved and the
            // control stays visible.
            if (whiteboardControl.Whiteboard == null)
            {
                return;
            }
            if (_dir == null)
            {
                _dir = DradarelWhiteboardDirManager.Instance().CreateItem(null);
            }
            // Any open image edit is ended before Save so the board is saved with the edit
            // finished.
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            whiteboardControl.Whiteboard.Save(_dir);
            whiteboardControl.Uninitialize();
            Visibility = Visibility.Collapsed;
            OnWhiteboardQuestionChanged(_dir);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            whiteboardControl.Uninitialize();
            Visibility = Visibility.Collapsed;
        }

        #endregion
        
        #region PublicInterface

        /// <summary>
        /// Input stays disabled and the loading indicator visible until
        /// WhiteboardControl_OnWhiteboardInited runs.
        /// </summary>
        public void Config(DradarelWhiteboardDirectory dir)
        {
            LoadingWaiting.Visibility = Visibility.Visible;
            IsEnabled = false;

            _dir = dir;
            whiteboardControl.Config();
        }

        #endregion

        #region Event

        public event WhiteboardQuestionChangedEventHandle WhiteboardQuestionChanged;
        protected virtual void OnWhiteboardQuestionChanged(DradarelWhiteboardDirectory dir)
        {
            WhiteboardQuestionChangedEventHandle handle = WhiteboardQuestionChanged;
            if (handle != null) handle(dir);
        }

        #endregion

        #region WhiteboardEvent

        private void WhiteboardControl_OnWhiteboardInited(bool suc, string msg)
        {
            LoadingWaiting.Visibility = Visibility.Collapsed;
            IsEnabled = true;

            if (!suc)
            {
                whiteboardControl.Uninitialize();
                ToastMessage("白板创建失败。" + msg);
            }
            else
            {
                if (_dir != null)
                {
                    // Load returns 0 on success; any other value only shows a toast, and the
                    // editor stays enabled with an empty board.
                    int result = whiteboardControl.Whiteboard.Load(_dir);
                    if (result != 0)
                    {
                        ToastMessage("加载WhiteboardDirectory失败。");
                    }
                }
            }
        }

        private void ToastMessage(string msg)
        {
            Toaster.Toast(msg, null, false, 0, 0, PlacementMode.Center, 2000);
        }

        #endregion

        public event CompleteEventHandle Complete;
        protected virtual void OnComplete()
        {
            if (Complete != null) Complete();
        }
    }
}
