/*
 * A modal dialog for joining a class by numeric class id plus an optional description, returning
 * whether the join succeeded. Show opens it over the application's main window and, after
 * ShowDialog returns, reads _suc, which only the success branch of AddClassTeaStu_NotifyResult
 * sets to true. OnSubmit parses the id and calls PostNewAddClassTeaStuCommand, which sends the
 * current user's id and type, shows the waiting overlay and stops mouse input until the result
 * arrives. On success the returned stage list is stored in PublicBusiness before the window
 * closes.
 */
using Microsoft.Windows.Themes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business.Response;
using VeldaRel.Business.Server;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Business.Model;
using VeldaRel.Business;
using VeldaRel.Pages.VirtualKeyboard;
using VeldaRel.Waiting;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// JoinClassWindow.xaml 的交互逻辑
    /// </summary>
    public partial class JoinClassWindow : Window
    {
        //是否成功
        private bool _suc = false;

        public JoinClassWindow()
        {
            InitializeComponent();
            this.IsVisibleChanged += JoinClassWindow_IsVisibleChanged;
        }

        /// <summary>
        /// 可见值更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JoinClassWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Background priority defers this until higher-priority dispatcher work such as layout
            // has run, so the text box can take keyboard focus; the caret is then placed after any
            // existing text. It is queued on both show and hide.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
            {
                Keyboard.Focus(this.ClassIdTextBox);
                ClassIdTextBox.Select(ClassIdTextBox.Text.Length, 0);
            }));
        }

        /// <summary>
        /// Window鼠标左键按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #region 静态方法
        /// <summary>
        /// 加入班级窗口
        /// </summary>
        public static bool Show()
        {
            try
            {
                JoinClassWindow win = new JoinClassWindow()
                {
                    Owner = Application.Current.MainWindow
                };
                win.ShowDialog();

                // The closed window's fields remain readable, so the result is taken after
                // ShowDialog returns.
                return win._suc;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);

                // An exception is logged and treated as not joined.
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOk(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _suc = false;

            this.Close();
        }

        /// <summary>
        /// 提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSubmit(object sender, RoutedEventArgs e)
        {
            // The id is trimmed and must parse as an int; empty or non-numeric text such as "12a"
            // is reported as a missing class and nothing is sent. " 42 " becomes 42.
            string id = this.ClassIdTextBox.Text.Trim();

            int classId = 0;
            if (!int.TryParse(id, out classId))
            {
                ToastMessage("班级不存在，您无法加入该班级");
                return;
            }

            string desc = this.DescTextBox.Text.Trim();
            // 加入班级
            PostNewAddClassTeaStuCommand(classId, App.UserConfigInfos().UserType, desc, null);
        }

        #region 网络请求
        /// <summary>
        /// 加入班级
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="type"></param>
        /// <param name="desc"></param>
        /// <param name="subjectIdList"></param>
        private void PostNewAddClassTeaStuCommand(int classId, UserType type, string desc, IList<int> subjectIdList)
        {
            this.Waiting.Visibility = Visibility.Visible;
            // IsHitTestVisible false stops mouse input on the window while the request is pending.
            this.IsHitTestVisible = false;

            CommandOfAddClassTeaStu cmd = new CommandOfAddClassTeaStu();
            cmd.DeliveryParam = new Business.Params.JoinClassParams
            {
                ClassId = classId,
                ApplyerId = App.UserConfigInfos().Id,
                Description = desc,
                StuOrTeaSubIds = subjectIdList == null ? null : String.Join(",", subjectIdList),
                UserType = (int)type
            };
            cmd.NotifyResult += AddClassTeaStu_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 加入班级返回结果
        /// </summary>
        /// <param name="cmd"></param>
        private void AddClassTeaStu_NotifyResult(Command cmd)
        {
            // Overlay and input are restored first, whatever the outcome.
            this.Waiting.Visibility = Visibility.Collapsed;
            this.IsHitTestVisible = true;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // A disconnected failure closes the window with _suc still false; other failures
                // show the error and keep the window open.
                if (cmd.Disconnected)
                {
                    this.Close();
                }
                else
                    Toaster.Toast(this, cmd.GetErrorMessage());
            }
            else
            {
                // Set before Close so Show returns true.
                _suc = true;

                // If the model is not a JoinClassModel the shared stage list is left as it was.
                JoinClassModel f = cmd.Model as JoinClassModel;
                if (f != null)
                {
                    PublicBusiness.StageGradeSubjectLinkageList = f.StageList;
                }
                this.Close();
                // This toast is raised after Close through the overload that takes no window.
                Toaster.Toast("加入班级成功！");
            }
        }
        #endregion

        /// <summary>
        /// 右下角提示
        /// </summary>
        /// <param name="str"></param>
        private void ToastMessage(string str)
        {
            Toaster.Toast(this, str);
        }
    }
}
