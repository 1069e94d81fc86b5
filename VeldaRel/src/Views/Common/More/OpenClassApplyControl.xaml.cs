/*
 * A WPF form for applying to open a class. GotoOpenClass hides the type-dependent rows, then
 * chains two requests: the teacher's school, stages and grades, followed by the class types. The
 * user picks a stage, grade and type in sub-panels that replace the main grid, chooses an end date
 * from a popup, and can add an image from the camera or from a file; the image is copied into an
 * in-memory stream. On submit the form is validated, the image is uploaded first if there is one,
 * and then the add-class command is sent with the returned URL. Every request shows the waiting
 * overlay and blocks input until its result handler undoes both, and the host is told of the
 * outcome through the Cancel, Complete and DoPhoto events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using VeldaRel.Component.DateFilter;
using VeldaRel.Component.Photo;
using VeldaRel.Views.Container;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;

namespace VeldaRel.Views.Common.More
{
    /// <summary>
    /// OpenClassApplyControl.xaml 开课申请
    /// </summary>
    public partial class OpenClassApplyControl
    {
        /// <summary>
        /// Zero means "not chosen yet"; OnSubmit rejects a zero stage, grade or type id. _schoolId
        /// is filled only from the school data the server returns.
        /// </summary>
        private int _schoolId;
        private int _stageId;
        private int _gradeId;
        private int _typeId;
        /// <summary>
        /// Holds the whole chosen image in memory, detached from its file. This control owns it and
        /// disposes it when the image is replaced, after a successful submit, or in Release.
        /// </summary>
        private MemoryStream _memoryStream;
        /// <summary>
        /// File name only, without the directory, taken from FileInfo.Name; it is sent as the
        /// upload's FileName.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// Created on the first date click and reused after that; Release drops it through
        /// HideDateSelect.
        /// </summary>
        private DateFilterPopup _filterPopup;
        /// <summary>
        /// Stays null until a date is picked, and is sent as EndTime whatever class type is chosen.
        /// </summary>
        private DateTime? _date;
        /// <summary>
        /// Non-null only while the camera view is open; it is created in ShowPhotoViewer and
        /// cleared in HidePhotoViewer.
        /// </summary>
        private PhotoViewer _photoViewer;

        public OpenClassApplyControl()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     释放
        /// </summary>
        public void Release()
        {
            if (null != _memoryStream)
            {
                // Setting the field to null afterwards lets SubmitOpenClassApply see that no image
                // remains.
                _memoryStream.Close();
                _memoryStream = null;
            }
            // Unhooks the date handler and drops the popup, so the next ShowDateSelect builds a
            // fresh one.
            HideDateSelect();
        }

        /// <summary>
        ///     进入开课申请
        /// </summary>
        public void GotoOpenClass()
        {
            // Starts in the None layout, which hides the end-date, payment and local-school rows
            // until a type is saved.
            ShowClassType(OpenClassType.None);
            PostNewGetSchoolStageGradeByTeacherId();
        }

        /// <summary>
        ///     更多菜单取消
        /// </summary>
        public event Action Cancel;

        /// <summary>
        ///     取消操作通知界面
        /// </summary>
        protected virtual void OnCancel()
        {
            // Copies the delegate to a local first, so a handler removed between the null check
            // and the call cannot cause a null reference.
            var handle = Cancel;
            if (null != handle) handle();
        }

        /// <summary>
        ///     更多菜单完成结果
        /// </summary>
        public event Action<MoreAction> Complete;

        /// <summary>
        ///     完结操作通知界面
        /// </summary>
        /// <param name="action"></param>
        protected virtual void OnComplete(MoreAction action)
        {
            var handle = Complete;
            if (null != handle) handle(action);
        }

        /// <summary>
        ///     取消退出
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
            => OnCancel();

        /// <summary>
        ///     班级名称文本框获得焦点，修改对齐方式到左侧
        /// </summary>
        private void ClassNameTextBox_OnGotFocus(object sender, RoutedEventArgs e)
            => ClassNameTextBox.TextAlignment = TextAlignment.Left;

        /// <summary>
        ///     班级名称文本框失去焦点，修改对齐方式到右侧
        /// </summary>
        private void ClassNameTextBox_OnLostFocus(object sender, RoutedEventArgs e)
            => ClassNameTextBox.TextAlignment = TextAlignment.Right;

        /// <summary>
        ///     课程阶段按钮－选择
        /// </summary>
        private void OnSelectStage(object sender, RoutedEventArgs e)
        {
            // The main form stays hidden while the stage list is shown; OnCancelStage or
            // OnSaveStage brings it back.
            OpenClassApplyGrid.Visibility = Visibility.Collapsed;
            StageSelectGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        ///     学届按钮－选择
        /// </summary>
        private void OnSelectSession(object sender, RoutedEventArgs e)
        {
            OpenClassApplyGrid.Visibility = Visibility.Collapsed;
            GradeSelectGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        ///     班级类型按钮－选择
        /// </summary>
        private void OnSelectClassType(object sender, RoutedEventArgs e)
        {
            OpenClassApplyGrid.Visibility = Visibility.Collapsed;
            ClassTypeSelectGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        ///     日期按钮－选择
        /// </summary>
        private void OnSelectDate(object sender, RoutedEventArgs e)
        {
            ShowDateSelect();
        }

        /// <summary>
        ///     显示日历选择
        /// </summary>
        private void ShowDateSelect()
        {
            // The handler is attached only when the popup is created, so repeated clicks never
            // stack handlers.
            if (null == _filterPopup)
            {
                _filterPopup = new DateFilterPopup
                {
                    PlacementTarget = this,
                    Placement = PlacementMode.Center
                };
                _filterPopup.DateSelectionChanged += _filterPopup_DateSelectionChanged;
            }
            // Passes the current choice, which is null before the first pick.
            _filterPopup.Show(_date);
        }

        /// <summary>
        ///     日期选择完成
        /// </summary>
        private void _filterPopup_DateSelectionChanged()
        {
            DateTime? date = _filterPopup.StartDateTime;
            // A null start date is ignored and the previously chosen date is kept.
            if (null == date) return;
            _date = date.Value;
            // Shown as year-month-day with a four-digit year and two-digit month and day.
            DateTextBlock.Text = _date.Value.ToString("yyyy-MM-dd");
        }
        /// <summary>
        ///     隐藏日历选择
        /// </summary>
        private void HideDateSelect()
        {
            if (null != _filterPopup)
            {
                _filterPopup.DateSelectionChanged -= _filterPopup_DateSelectionChanged;
                _filterPopup = null;
            }
        }

        #region   图片选择弹层
        /// <summary>
        ///     课程图片弹出层
        /// </summary>
        private void ClassImageButton_OnClick(object sender, RoutedEventArgs e)
        {
            ClassImageTypePopup.IsOpen = true;
        }

        /// <summary>
        ///     选择图片类型（拍照/本地图片）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectPictureType(object sender, SelectionChangedEventArgs e)
        {
            // Closes the type popup before acting, so the camera view or file dialog is not
            // covered by it.
            ClassImageTypePopup.IsOpen = false;
            ListBox list = sender as ListBox;
            if (null == list) return;
            // Index 0 is the camera and index 1 is a local file; any other index, including -1,
            // does nothing.
            switch (list.SelectedIndex)
            {
                case 0:
                    StartPhoto();
                    break;
                case 1:
                    SelectPicture();
                    break;
            }
            // Clearing the selection lets the same entry fire SelectionChanged again next time.
            // The reset itself raises the event once more, but -1 matches no case.
            list.SelectedIndex = -1;
        }

        /// <summary>
        ///     拍照
        /// </summary>
        private void StartPhoto()
        {
            // Opens the camera view only if a capture device is found; otherwise a message box
            // owned by the main window explains why.
            if (PhotoViewer.HadVideoCapture())
            {
                ShowPhotoViewer();
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "未找到拍照设备！请确保您的设备能够正常工作。");
            }
        }
        /// <summary>
        ///     拍照界面
        /// </summary>
        private void ShowPhotoViewer()
        {
            // Tells the host the camera view is opening before the view exists.
            OnDoPhoto(true);
            // Only one view is created; a repeated call while it is open just raises DoPhoto(true)
            // again.
            if (null == _photoViewer)
            {
                _photoViewer = ViewManager.Instance().Add<PhotoViewer>();
                _photoViewer.Init();
                _photoViewer.PhotoFinish += PhotoViewer_PhotoFinish;
                //在课堂进行拍照
                if (UserConfigInfos.Instance().UserType == UserType.Student)
                {
                    // A student user gets the viewer's in-class binding.
                    _photoViewer.SetInClassBindingEvent();
                }
            }
        }
        /// <summary>
        ///     隐藏拍照界面
        /// </summary>
        private void HidePhotoViewer()
        {
            if (null != _photoViewer)
            {
                // Unhooks before removal, so the removed view holds no reference back to this
                // control.
                _photoViewer.PhotoFinish -= PhotoViewer_PhotoFinish;
                ViewManager.Instance().Remove(_photoViewer);
                _photoViewer = null;
            }
            // DoPhoto(false) is raised even if no viewer was open, so the host always gets a
            // closing signal.
            OnDoPhoto(false);
        }

        /// <summary>
        ///     拍照完成
        /// </summary>
        private void PhotoViewer_PhotoFinish(bool ok, BitmapImage image)
        {
            // A successful shot is written to a JPG file and then goes through the same path as a
            // file picked from disk. The viewer is closed whether or not the shot succeeded.
            if (ok)
            {
                string file = BitmapImageConvertFunc.BitmapImageToFile(image, BitmapImageConvertFunc.PictureType.Jpg);
                SelectClassImageFile(file);
            }
            HidePhotoViewer();
        }

        /// <summary>
        ///     选择图片文件
        /// </summary>
        private void SelectPicture()
        {
            // Pairs of "description|patterns"; the first entry accepts all three extensions at
            // once.
            const string filter = "图片文件|*.jpg;*.jpeg;*.png|jpg文件|*.jpg|jpeg文件|*.jpeg|png文件|*.png";
            string file = FileFilterDialog.OpenAuthPicture("选择图片", filter);
            // A blank result leaves any earlier image in place.
            if (string.IsNullOrWhiteSpace(file)) return;
            SelectClassImageFile(file);
        }

        /// <summary>
        ///     处理拍照事件
        /// </summary>
        public event Action<bool> DoPhoto;

        /// <summary>
        ///     处理拍照事件
        /// </summary>
        /// <param name="show"></param>
        protected virtual void OnDoPhoto(bool show)
        {
            var handle = DoPhoto;
            if (null != handle) handle(show);
        }

        #endregion

        /// <summary>
        ///     提交开课申请
        /// </summary>
        private void OnSubmit(object sender, RoutedEventArgs e)
        {
            // The checks run in order and only the first failure is shown. For example, a blank
            // name with no stage reports only the name.
            if (string.IsNullOrWhiteSpace(ClassNameTextBox.Text))
            {
                ToastMessage("班级名称不能为空");
            }
            else if (_stageId == 0)
            {
                ToastMessage("学段不能为空");
            }
            else if (_gradeId == 0)
            {
                ToastMessage("学届不能为空");
            }
            else if (_typeId == 0)
            {
                ToastMessage("班级类型不能为空");
            }
            else if (ClassTypeTextBlock.Text.Trim() == "普通班" && _date == null)
            {
                ToastMessage("截至日期不能为空");
            }
            else
            {
                SubmitOpenClassApply();
            }
        }
        /// <summary>
        ///     提交开课申请
        /// </summary>
        private void SubmitOpenClassApply()
        {
            // The image is optional. With no name or no stream, the class is created directly with
            // a null PicUrl; otherwise upload and create run in sequence.
            if (string.IsNullOrWhiteSpace(_fileName) || null == _memoryStream)
            {
                PostNewAddClassGradeCommand(null);
            }
            else
            {
                PostNewUploadClassImageFileCommand();
            }
        }
        /// <summary>
        ///     上传图片
        /// </summary>
        private void PostNewUploadClassImageFileCommand()
        {
            // The overlay and the disabled hit testing stop a second submit until
            // UploadClassImageFile_NotifyResult restores them.
            OpenClassWaiting.Visibility = Visibility.Visible;
            this.IsHitTestVisible = false;
            // Rewinding means a resubmit after a failure sends the stream from its start.
            _memoryStream.Position = 0;
            var cmd = new CommandOfUploadClassImageFile
            {
                DeliveryParam = new ClassImageFilePamras
                {
                    Stream = _memoryStream,
                    FileName = _fileName
                }
            };
            cmd.NotifyResult += UploadClassImageFile_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        /// <summary>
        ///     执行上传图片
        /// </summary>
        private void UploadClassImageFile_NotifyResult(Command cmd)
        {
            OpenClassWaiting.Visibility = Visibility.Collapsed;
            this.IsHitTestVisible = true;

            // On failure the stream and file name are kept, so pressing submit again retries the
            // upload.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                UploadCourseModel model = (UploadCourseModel)cmd.Model;
                // If the result has no model, the class is still created, with a null picture URL.
                PostNewAddClassGradeCommand(model?.SourceFileUrl);
            }
        }
        /// <summary>
        ///     提交开课申请
        /// </summary>
        private void PostNewAddClassGradeCommand(string picUrl)
        {
            // Input stays blocked until AddClassGrade_NotifyResult runs.
            OpenClassWaiting.Visibility = Visibility.Visible;
            this.IsHitTestVisible = false;
            // FreeOrNot is sent as the constant 2 for every type. IsOnlyGK is 1 only when the
            // checkbox is exactly true; false or indeterminate gives 0.
            var cmd = new CommandOfAddClassGrade
            {
                DeliveryParam = new OpenClassParams
                {
                    CreaterId = UserConfigInfos.Instance().Id,
                    SchoolId = _schoolId,
                    SchoolStageId = _stageId,
                    GradeId = _gradeId,
                    CommonTypeId = _typeId,
                    Name = ClassNameTextBox.Text.Trim(),
                    FreeOrNot = 2,
                    EndTime = _date,
                    IsOnlyGK = OnlySchoolCheckBox.IsChecked == true ? 1 : 0,
                    PicUrl = picUrl
                }
            };
            // The result arrives through NotifyResult, which restores the overlay and input before
            // doing anything else.
            cmd.NotifyResult += AddClassGrade_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        /// <summary>
        ///     执行提交开课申请
        /// </summary>
        private void AddClassGrade_NotifyResult(Command cmd)
        {
            OpenClassWaiting.Visibility = Visibility.Collapsed;
            this.IsHitTestVisible = true;

            // On failure the image stream is kept, so a retry can still upload it.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // Clearing the stream and file name means the next application starts without an
                // image unless one is chosen again.
                if (null != _memoryStream)
                {
                    _memoryStream.Dispose();
                    _memoryStream = null;
                }
                _fileName = string.Empty;
                // This success toast uses the overload without the control, unlike ToastMessage.
                Toaster.Toast("创建班级成功");
                // Asks the host to refresh after the class is created.
                OnComplete(MoreAction.Refresh);
            }
        }

        private void ToastMessage(string msg)
        {
            // Passes this control to Toaster.Toast.
            Toaster.Toast(this, msg);
        }

        #region  课程阶段选择

        /// <summary>
        ///     取消课程阶段选择
        /// </summary>
        private void OnCancelStage(object sender, RoutedEventArgs e)
        {
            OpenClassApplyGrid.Visibility = Visibility.Visible;
            StageSelectGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        ///     保存课程阶段选择
        /// </summary>
        private void OnSaveStage(object sender, RoutedEventArgs e)
        {
            // The list holds the server's SchoolStageList, so its items are cast to
            // SchoolStageModel. Selection is preset to index 0 after loading, so the null case
            // arises mainly when the list is empty.
            SchoolStageModel selectedItem = (SchoolStageModel)StageListBox.SelectedItem;
            if (null == selectedItem)
            {
                ToastMessage("请选择学段");
                return;
            }
            OpenClassApplyGrid.Visibility = Visibility.Visible;
            StageSelectGrid.Visibility = Visibility.Collapsed;
            StageTextBlock.Text = selectedItem.Name;
            // The id is set only here. The preset selection alone leaves _stageId at 0, so submit
            // reports a missing stage until this panel is saved once.
            _stageId = selectedItem.Id;
        }

        #endregion

        #region  学届选择

        /// <summary>
        ///     取消学届选择
        /// </summary>
        private void OnCancelGrade(object sender, RoutedEventArgs e)
        {
            OpenClassApplyGrid.Visibility = Visibility.Visible;
            GradeSelectGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        ///     保存学届选择
        /// </summary>
        private void OnSaveGrade(object sender, RoutedEventArgs e)
        {
            // As with stages, the preset first grade counts only after this panel is saved.
            GradeModel selectedItem = (GradeModel)GradeListBox.SelectedItem;
            if (null == selectedItem)
            {
                ToastMessage("请选择学届");
                return;
            }
            OpenClassApplyGrid.Visibility = Visibility.Visible;
            GradeSelectGrid.Visibility = Visibility.Collapsed;
            GradeTextBlock.Text = selectedItem.Name;
            _gradeId = selectedItem.Id;
        }

        #endregion

        #region  班级类型选择

        /// <summary>
        ///     取消班级类型选择
        /// </summary>
        private void OnCancelClassType(object sender, RoutedEventArgs e)
        {
            OpenClassApplyGrid.Visibility = Visibility.Visible;
            ClassTypeSelectGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        ///     保存班级类型选择
        /// </summary>
        private void OnSaveClassType(object sender, RoutedEventArgs e)
        {
            // Items come from the class-type request and are cast to CommonTypeModel.
            CommonTypeModel selectedItem = (CommonTypeModel)ClassTypeListBox.SelectedItem;
            if (null == selectedItem)
            {
                ToastMessage("请选择班级类型");
                return;
            }
            OpenClassApplyGrid.Visibility = Visibility.Visible;
            ClassTypeSelectGrid.Visibility = Visibility.Collapsed;
            ClassTypeTextBlock.Text = selectedItem.Name;
            _typeId = selectedItem.Id;
            // Maps the type by its display name. A name other than the three below keeps the
            // previous layout while _typeId still changes.
            switch (selectedItem.Name)
            {
                case "普通班":
                    ShowClassType(OpenClassType.Normal);
                    break;
                case "公开班":
                    ShowClassType(OpenClassType.Public);
                    break;
                case "体验班":
                    ShowClassType(OpenClassType.Trial);
                    break;
            }
        }
        #endregion

        /// <summary>
        ///     显示班级类型
        /// </summary>
        /// <param name="type"></param>
        private void ShowClassType(OpenClassType type)
        {
            // None and Trial share one layout, with all three optional rows hidden.
            switch (type)
            {
                case OpenClassType.None:
                case OpenClassType.Trial:
                    EndDateBorder.Visibility = Visibility.Collapsed;
                    PaymentTypeBorder.Visibility = Visibility.Collapsed;
                    OnlyLocalSchoolWatchBorder.Visibility = Visibility.Collapsed;
                    break;
                case OpenClassType.Normal:
                    EndDateBorder.Visibility = Visibility.Visible;
                    PaymentTypeBorder.Visibility = Visibility.Visible;
                    OnlyLocalSchoolWatchBorder.Visibility = Visibility.Collapsed;
                    break;
                case OpenClassType.Public:
                    EndDateBorder.Visibility = Visibility.Collapsed;
                    PaymentTypeBorder.Visibility = Visibility.Collapsed;
                    OnlyLocalSchoolWatchBorder.Visibility = Visibility.Visible;
                    // Public classes default to local-school only. Switching to another type later
                    // hides the row but leaves the box checked, so IsOnlyGK can still be sent as
                    // 1.
                    OnlySchoolCheckBox.IsChecked = true;
                    break;
            }
        }
        /// <summary>
        ///     选择课程图片处理
        /// </summary>
        private void SelectClassImageFile(string file)
        {
            // The copy runs before the preview and has its own error handling. If the preview
            // fails, the copied stream stays and would still be uploaded; if the copy fails, the
            // preview may still show.
            CopyMemoryStream(file);
            try
            {
                ClassImage.Source = BitmapImageLoader.CreateNoPosition(file);
            }
            catch (Exception ecp)
            {
                ClassImage.Source = null;
                ToastMessage(string.Format("读取图片出现异常:{0}", ecp.Message));
            }
        }

        /// <summary>
        ///     创建图片流
        /// </summary>
        /// <param name="file"></param>
        private void CopyMemoryStream(string file)
        {
            try
            {
                // FileInfo supplies the bare file name stored for the upload.
                FileInfo fileInfo = new FileInfo(file);
                // The old stream is disposed before reading, so a failed read leaves no image
                // rather than the previous one.
                if (null != _memoryStream)
                    _memoryStream.Dispose();
                _fileName = fileInfo.Name;
                FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
                // Buffers the whole file in memory with a single Read sized to its length. The
                // file is then closed and the data no longer depends on it.
                byte[] bytes = new byte[fileStream.Length];
                fileStream.Read(bytes, 0, bytes.Length);
                fileStream.Close();
                _memoryStream = new MemoryStream(bytes);
            }
            catch (Exception ecp)
            {
                // Reports the failure and resets both fields; SubmitOpenClassApply then creates
                // the class without an image.
                ToastMessage(string.Format("读取图片出现异常:{0}", ecp.Message));
                if (null != _memoryStream)
                    _memoryStream.Dispose();
                _memoryStream = null;
                _fileName = string.Empty;
            }

        }
        /// <summary>
        ///     获取学校学段学届数据
        /// </summary>
        private void PostNewGetSchoolStageGradeByTeacherId()
        {
            // First step of the loading chain started by GotoOpenClass; the class-type request
            // follows only if this one succeeds.
            OpenClassWaiting.Visibility = Visibility.Visible;
            this.IsHitTestVisible = false;
            var cmd = new CommandOfGetSchoolStageGradeByTeacherId
            {
                UriParam = UserConfigInfos.Instance().Id
            };
            cmd.NotifyResult += GetSchoolStageGradeByTeacherId_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        ///     执行获取学校学段学届数据
        /// </summary>
        private void GetSchoolStageGradeByTeacherId_NotifyResult(Command cmd)
        {
            OpenClassWaiting.Visibility = Visibility.Collapsed;
            this.IsHitTestVisible = true;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // The cast expects SchoolStageGradeModel, with School, SchoolStageList and
                // GradeList filled in.
                SchoolStageGradeModel schoolStageGradeModel = (SchoolStageGradeModel)cmd.Model;
                //设置学校、学段、学届
                SchoolNameTextBlock.Text = schoolStageGradeModel.School.Name;
                StageListBox.ItemsSource = schoolStageGradeModel.SchoolStageList;
                // Presets the first entry in each list, but the ids are taken only when a
                // selection panel is saved.
                StageListBox.SelectedIndex = 0;
                GradeListBox.ItemsSource = schoolStageGradeModel.GradeList;
                GradeListBox.SelectedIndex = 0;
                // The school comes from the server, not from a user choice, and is sent as
                // SchoolId on submit.
                _schoolId = schoolStageGradeModel.School.Id;
                //获取班级类型
                PostNewGetCommonTypeListIsClassTypes();
            }
        }

        /// <summary>
        ///     获取班级类型
        /// </summary>
        private void PostNewGetCommonTypeListIsClassTypes()
        {
            // Blocks input again for the second request of the chain.
            OpenClassWaiting.Visibility = Visibility.Visible;
            this.IsHitTestVisible = false;
            var cmd = new CommandOfGetCommonTypeListIsClassTypes();
            cmd.NotifyResult += GetCommonTypeListIsClassTypes_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        ///     执行获取班级类型
        /// </summary>
        private void GetCommonTypeListIsClassTypes_NotifyResult(Command cmd)
        {
            OpenClassWaiting.Visibility = Visibility.Collapsed;
            this.IsHitTestVisible = true;

            // On failure the type list stays empty, and OnSaveClassType then asks the user to pick
            // a type.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // The cast expects a list of CommonTypeModel.
                IList<CommonTypeModel> list = (IList<CommonTypeModel>)cmd.Model;
                //设置班级类型
                ClassTypeListBox.ItemsSource = list;
                ClassTypeListBox.SelectedIndex = 0;
                // Focus is set at Background priority, so it runs after dispatcher work of higher
                // priority, such as layout, and the name box can take the keyboard once the form
                // is usable.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(
                    () => { Keyboard.Focus(ClassNameTextBox); }));
            }
        }
    }
}
