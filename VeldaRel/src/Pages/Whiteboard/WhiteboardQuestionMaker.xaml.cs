/*
 * Hosts a whiteboard for authoring a question and hands the saved directory to
 * WhiteboardQuestionChanged subscribers. Input is blocked behind the loading overlay from Config
 * until initialization reports back, and then any existing directory is loaded. Requests from the
 * inner control open a background-pattern or shape picker, created on demand in the app view
 * container. Each picker is removed after its first result and is rebuilt on the next request.
 * Complete saves into the directory, creating one if needed, then tears down and hides.
 */
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Pages.RecordPlay;
using VeldaRel.Waiting;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VeldaRel.Pages.Whiteboard
{
    /// <summary>
    /// WhiteboardQuestionMaker.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteboardQuestionMaker : UserControl
    {
        public event WhiteboardQuestionChangedEventHandle WhiteboardQuestionChanged;

        protected virtual void OnWhiteboardQuestionChanged(DradarelWhiteboardDirectory dir)
        {
            if (WhiteboardQuestionChanged != null)
            {
                WhiteboardQuestionChanged(dir);
            }
        }
        /// <summary>
        /// Loaded on init and saved on complete; if Config passed null, a new directory is created
        /// at completion.
        /// </summary>
        DradarelWhiteboardDirectory _dir;
        /// <summary>
        /// Live picker instances; null whenever that picker is not shown, which is the condition
        /// the Show and Hide helpers test.
        /// </summary>
        BackgroundPatternControl _backgroundPatternControl;
        ShapeSelectControl _shapeSelectControl;
        public WhiteboardQuestionMaker()
        {
            InitializeComponent();   
        }

        /// <summary>
        /// Does nothing if the whiteboard was never created. EndEditImage runs before Save, so the
        /// saved state reflects it, and subscribers receive the directory only after the view is
        /// collapsed.
        /// </summary>
        private void OnComplete(object sender, RoutedEventArgs e)
        {
            if (whiteboardControl.Whiteboard == null)
            {
                return;
            }
            if (_dir == null)
            {
                _dir = App.WhiteboardDirectoryManager().CreateItem(null);
            }
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone,true);
            whiteboardControl.Whiteboard.Save(_dir);
            whiteboardControl.Uninitialize();
            Visibility = System.Windows.Visibility.Collapsed;
            this.WhiteboardQuestionChanged(_dir);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            whiteboardControl.Uninitialize();
            Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Returns before initialization finishes; WhiteboardControl_OnWhiteboardInited re-enables
        /// the control and loads dir.
        /// </summary>
        public void Config(DradarelWhiteboardDirectory dir)
        {
            LoadingWaiting.Visibility = System.Windows.Visibility.Visible;
            this.IsEnabled = false;
            _dir = dir;

            whiteboardControl.Visibility = System.Windows.Visibility.Visible;            
            whiteboardControl.Config();
        }


        /// <summary>
        /// Init runs on every request, even when the picker already exists and Show created
        /// nothing.
        /// </summary>
        private void WhiteboardControl_OnNotifyBackgrounVisible()
        {
            ShowBackgroundPatternControl();
            _backgroundPatternControl.Init();
        }

        /// <summary>
        /// Mirrors Config's blocking: input is re-enabled whether or not creation succeeded. Unlike
        /// on failure, a load error leaves the board usable and the toast carries no error code.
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
                    this.ToastMessage("加载WhiteboardDirectory失败。");
                }
            }
        }

        /// <summary>
        /// Opens the shape picker in AddQuestion mode with the board info from the request.
        /// </summary>
        private void WhiteboardControl_OnNotifyShapeSelectVisible(WhiteboardInfo info)
        {            
            ShowShapeSelectControl();
            _shapeSelectControl.Show(info,WhiteboardMode.AddQuestion);
        }

        /// <summary>
        /// Shows the toast without passing this control as owner.
        /// </summary>
        private void ToastMessage(string msg)
        {
            Toaster.Toast(msg);
        }

        /// <summary>
        /// A picker is created only when none is live; it is subscribed and added to the view
        /// container before it can raise a result.
        /// </summary>
        private void ShowBackgroundPatternControl()
        {
            if (_backgroundPatternControl == null)
            {
                _backgroundPatternControl = new BackgroundPatternControl();
                _backgroundPatternControl.BackgroundPatternChanged += new BackgroundPatternChangedEventHandle(BackgroundPatternControl_OnBackgroundPatternChanged);
                App.ViewContainer().Add(_backgroundPatternControl);
            }
        }

        private void HideBackgroundPatternControl()
        {
            if (_backgroundPatternControl != null)
            {
                App.ViewContainer().Remove(_backgroundPatternControl);
                // A new delegate still unsubscribes, because delegates compare equal by target and
                // method.
                _backgroundPatternControl.BackgroundPatternChanged -= new BackgroundPatternChangedEventHandle(BackgroundPatternControl_OnBackgroundPatternChanged);
                _backgroundPatternControl = null;
            }
        }

        /// <summary>
        /// A null pattern leaves the background unchanged; the picker is closed in both cases.
        /// </summary>
        private void BackgroundPatternControl_OnBackgroundPatternChanged(BackgroundPattern pattern)
        {
            if (pattern != null)
            {
                whiteboardControl.SetBackgroundPattern(pattern);
            }
            HideBackgroundPatternControl();
        }

        private void ShowShapeSelectControl()
        {
            if (_shapeSelectControl == null)
            {
                _shapeSelectControl = new ShapeSelectControl();
                _shapeSelectControl.InsertShape += new InsertShapeEventHandle(ShapeSelectControl_OnInsertShape);
                App.ViewContainer().Add(_shapeSelectControl);
            }
        }

        private void HideShapeSelectControl()
        {
            if (_shapeSelectControl != null)
            {
                App.ViewContainer().Remove(_shapeSelectControl);
                _shapeSelectControl.InsertShape -= new InsertShapeEventHandle(ShapeSelectControl_OnInsertShape);
                _shapeSelectControl = null;
            }
        }

        /// <summary>
        /// A null shape inserts nothing. The picker is removed and detached in both cases, so the
        /// next request builds a new one.
        /// </summary>
        private void ShapeSelectControl_OnInsertShape(WhiteboardShape shape)
        {
            if (shape != null)
            {
                whiteboardControl.InsertShape(shape);
            }
            HideShapeSelectControl();
        }
    }
}
