/*
 * Collects identity-verification details and submits them through a chain of asynchronous business
 * commands. The details are school, ID number, name and phone, plus an optional certificate type
 * and code and an optional photo. GotoAuth and GoToAuthenAccount reset the form and reload the
 * certificate types. OnSubmitAuth checks the required fields. SubmitAuth then either uploads the
 * photo and passes on the returned URL, or sends the request straight away. While each command
 * runs, the waiting overlay shows and hit testing is off until its result handler runs.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;

namespace VeldaRel.Views.Common.More
{
    /// <summary>
    /// OpenClassAuthControl.xaml 的交互逻辑
    /// </summary>
    public partial class OpenClassAuthControl
    {
        /// <summary>
        /// Holds the photo chosen in OnSetCredentialsPicture. This control disposes it on reset, on
        /// replacement and after a successful submit. It is null when no photo is loaded.
        /// </summary>
        private MemoryStream _memoryStream;
        /// <summary>
        /// An empty value means no photo. SubmitAuth checks this field, not the stream, to choose
        /// the upload path.
        /// </summary>
        private string _fileName;

        public OpenClassAuthControl()
        {
            InitializeComponent();
        }

        public void SetAccount(string account)
        {
            AuthAccountRun.Text = account;
        }

        /// <summary>
        /// Public entry point for a fresh request. It shows the form, clears every input and the
        /// held photo, and starts loading the certificate types.
        /// </summary>
        public void GotoAuth()
        {
            RepeatAuthButton.Visibility = Visibility.Hidden;
            AuthResultGrid.Visibility = Visibility.Hidden;
            AuthRequestGrid.Visibility = Visibility.Visible;

            AuthSchoolTextBox.Text = string.Empty;
            IdCardTextBox.Text = string.Empty;
            NameTextBox.Text = string.Empty;
            PhoneTextBox.Text = string.Empty;

            if (_memoryStream != null)
            {
                _memoryStream.Dispose();
                _memoryStream = null;
            }

            _fileName = string.Empty;
            OtherCardComboBox.SelectedIndex = -1;
            OtherCardCodeTextBox.Text = string.Empty;
            CertificatesTexBlock.Text = string.Empty;

            PostNewGetCommonTypeListIsOtherCertificatesCommand();
        }

        /// <summary>
        /// Shows the result screen for a pending request, with the requesting picture and no retry
        /// button.
        /// </summary>
        public void GotoAuthRequesting(string reason)
        {
            RepeatAuthButton.Visibility = Visibility.Hidden;
            AuthResultGrid.Visibility = Visibility.Visible;
            AuthRequestGrid.Visibility = Visibility.Hidden;
            AuthWaiting.Visibility = Visibility.Hidden;

            AuthResultImage.Source = BitmapImageLoader.CreateNoPosition(SiteConst.AuthRequestingPictureUrl);
            AuthResultTextBlock.Text = reason;
        }

        /// <summary>
        /// Shows the same result screen with the failure picture and the retry button, which leads
        /// to GoToAuthenAccount.
        /// </summary>
        public void GotoAuthFailed(string reason)
        {
            RepeatAuthButton.Visibility = Visibility.Visible;
            AuthResultGrid.Visibility = Visibility.Visible;
            AuthRequestGrid.Visibility = Visibility.Hidden;
            AuthWaiting.Visibility = Visibility.Hidden;

            AuthResultImage.Source = BitmapImageLoader.CreateNoPosition(SiteConst.AuthFailurePictureUrl);
            AuthResultTextBlock.Text = reason;
        }

        /// <summary>
        /// Raised after a successful submission and when the user presses the finish button on the
        /// result screen.
        /// </summary>
        public event Action Complete;

        protected virtual void OnComplete()
        {
            Complete?.Invoke();
        }

        private void OnCompleteAuth(object sender, RoutedEventArgs e)
        {
            OnComplete();
        }

        private void OnRepeatAuth(object sender, RoutedEventArgs e)
        {
            GoToAuthenAccount();
        }

        /// <summary>
        /// Same reset as GotoAuth, including clearing the shown photo file name.
        /// </summary>
        private void GoToAuthenAccount()
        {
            RepeatAuthButton.Visibility = Visibility.Hidden;
            AuthResultGrid.Visibility = Visibility.Hidden;
            AuthRequestGrid.Visibility = Visibility.Visible;

            AuthSchoolTextBox.Text = string.Empty;
            IdCardTextBox.Text = string.Empty;
            NameTextBox.Text = string.Empty;
            PhoneTextBox.Text = string.Empty;
            if (_memoryStream != null)
            {
                _memoryStream.Dispose();
                _memoryStream = null;
            }

            _fileName = string.Empty;
            OtherCardComboBox.SelectedIndex = -1;
            OtherCardCodeTextBox.Text = string.Empty;
            CertificatesTexBlock.Text = string.Empty;
            PostNewGetCommonTypeListIsOtherCertificatesCommand();
        }

        private void PostNewGetCommonTypeListIsOtherCertificatesCommand()
        {
            AuthWaiting.Visibility = Visibility.Visible;
            // Turning off hit testing on the whole control blocks mouse input until the result
            // handler turns it back on. This stops a second command from starting in the meantime.
            IsHitTestVisible = false;

            var cmd = new CommandOfGetCommonTypeListIsOtherCertificates();
            // The handler is attached to each new command instance and is never detached.
            cmd.NotifyResult += GetCommonTypeListIsOtherCertificates_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetCommonTypeListIsOtherCertificates_NotifyResult(Command cmd)
        {
            AuthWaiting.Visibility = Visibility.Hidden;
            IsHitTestVisible = true;

            // On failure the combo box keeps its earlier ItemsSource, if it had one, and picking a
            // certificate type stays optional.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            var model = (IList<CommonTypeModel>)cmd.Model;

            OtherCardComboBox.ItemsSource = model;
        }
        
        private void OnSubmitAuth(object sender, RoutedEventArgs e)
        {
            // Only these four fields are required. Each is trimmed, so input made only of
            // whitespace is rejected. Checks stop at the first empty field, in the order school,
            // ID card, name, phone.
            string school = AuthSchoolTextBox.Text.Trim();

            if (string.IsNullOrWhiteSpace(school))
            {
                ToastMessage("认证学校不能为空");
                return;
            }

            string idCard = IdCardTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(idCard))
            {
                ToastMessage("身份证号不能为空");
                return;
            }

            string name = NameTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                ToastMessage("姓名不能为空");
                return;
            }

            string phone = PhoneTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(phone))
            {
                ToastMessage("手机号不能为空");
                return;
            }

            SubmitAuth();
        }

        private void SubmitAuth()
        {
            // For example, after picking a.png, _fileName is "a.png", so the photo is uploaded
            // first. If it is empty, the request is sent with a null picture URL.
            if (string.IsNullOrWhiteSpace(_fileName))
            {
                PostNewAddAuthenticationByClientCommand(null);
            }
            else
            {
                PostNewUploadAuthFileCommand();
            }
        }

        private void PostNewUploadAuthFileCommand()
        {
            AuthWaiting.Visibility = Visibility.Visible;
            IsHitTestVisible = false;
            // Rewinding lets the upload read the whole photo even if an earlier attempt moved the
            // position.
            _memoryStream.Position = 0;

            var cmd = new CommandOfUploadAuthFile
            {
                DeliveryParam = new AuthFileParams
                {
                    Stream = _memoryStream,
                    FileName = _fileName
                }
            };

            cmd.NotifyResult += UploadAuthFile_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void UploadAuthFile_NotifyResult(Command cmd)
        {
            AuthWaiting.Visibility = Visibility.Hidden;
            IsHitTestVisible = true;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            var model = (UploadCourseModel)cmd.Model;

            // If the upload returns no model, the request still goes out with a null picture URL.
            PostNewAddAuthenticationByClientCommand(model?.SourceFileUrl);
        }

        private void PostNewAddAuthenticationByClientCommand(string picUrl)
        {
            AuthWaiting.Visibility = Visibility.Visible;
            IsHitTestVisible = false;

            // The fields are read and trimmed again here, because this method is also reached from
            // the upload result and not only from OnSubmitAuth.
            string school = AuthSchoolTextBox.Text.Trim();
            string idCard = IdCardTextBox.Text.Trim();
            string name = NameTextBox.Text.Trim();
            string phone = PhoneTextBox.Text.Trim();

            var cmd = new CommandOfAddAuthenticationByClient
            {
                DeliveryParam = new AuthenticationByClientParams
                {
                    AccountId = UserConfigInfos.Instance().Id,
                    ContactsName = name,
                    ContactsPhone = phone,
                    SchoolName = school,
                    PersonIdentity = idCard,
                    PersonIdentityPic = picUrl,
                    IdNumber = OtherCardCodeTextBox.Text.Trim()
                }
            };

            // IdTypes is set only when a certificate type is selected, but IdNumber is always
            // sent, even when empty.
            var card = (CommonTypeModel) OtherCardComboBox.SelectedItem;
            if (card!=null)
            {
                ((AuthenticationByClientParams)cmd.DeliveryParam).IdTypes = card.TypeCode;
            }

            cmd.NotifyResult += AddAuthenticationByClient_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void AddAuthenticationByClient_NotifyResult(Command cmd)
        {
            AuthWaiting.Visibility = Visibility.Hidden;
            IsHitTestVisible = true;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // The message box is modal, so Complete is raised only after the user dismisses it.
            MessageBox.Show(Application.Current.MainWindow, SiteConst.AuthRequestingString);

            // The photo is released only on success. After a failed submit it stays loaded, so the
            // user can resubmit without picking it again.
            _memoryStream?.Dispose();
            _memoryStream = null;
            _fileName = string.Empty;

            OnComplete();
        }

        private void OnSetCredentialsPicture(object sender, RoutedEventArgs e)
        {
            // An empty path returns at once and leaves the current photo and its label unchanged.
            string fileFullName = FileFilterDialog.OpenAuthPicture("选择图片", @"图片文件|*.jpg;*.jpeg;*.png|jpg文件|*.jpg|jpeg文件|*.jpeg|png文件|*.png");
            if (string.IsNullOrWhiteSpace(fileFullName))
                return;

            var file = new FileInfo(fileFullName);
            // The size comes from FileInfo before any read, so an oversized file is rejected and
            // the photo held before stays in place.
            if (file.Length > SiteConst.MaxGifFileLenth)
            {
                ToastMessage("支持照片格式.jpg.jpeg.png,大小不超过5M");
                return;
            }

            try
            {
                _memoryStream?.Dispose();
                _fileName = string.Empty;

                var fs = new FileStream(fileFullName, FileMode.Open, FileAccess.Read);
                // The whole file is copied into memory, so the file stream is closed here and the
                // MemoryStream can be rewound before each upload.
                byte[] pic = new byte[fs.Length];
                fs.Read(pic, 0, pic.Length);
                fs.Close();

                _memoryStream = new MemoryStream(pic);
                _fileName = file.Name;

                CertificatesTexBlock.Text = file.Name;
                CertificatesTexBlock.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                ToastMessage($"读取证件图片出现异常:{ex.Message}");
                // After a read error no photo is held and the file name label is hidden.
                _memoryStream = null;
                _fileName = string.Empty;
                CertificatesTexBlock.Text = file.Name;
                CertificatesTexBlock.Visibility = Visibility.Hidden;

            }
        }

        /// <summary>
        /// Toasts are placed relative to this control rather than the main window.
        /// </summary>
        private void ToastMessage(string msg)
        {
            Toaster.Toast(this, msg);
        }
    }
}
