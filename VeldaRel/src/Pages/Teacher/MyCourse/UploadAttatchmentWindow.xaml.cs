/*
 * Runs a modal dialog that lets a teacher pick one file, name it and upload it as an attachment,
 * then hands the outcome back to the caller. The static Show creates the window with an empty
 * UploadAttatchmentResult, blocks on ShowDialog and returns that result. OnOk validates the name
 * and file, then hands the work to an AttatchmentUploader whose step, progress and completion
 * events update the window. Picking a file fills the name box from the file name until the user
 * types a name of their own, which two flags track.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using VeldaRel.Common;
using VeldaRel.Control;
using VeldaRel.Log;
using VeldaRel.Bridger;
using Microsoft.Win32;
using VeldaRel.Business;
using VeldaRel.Pages.Common;

namespace VeldaRel.Pages.Teacher.MyCourse
{
   /// <summary>
   /// Outcome returned by Show: Suc is set true only by a successful upload, and Md5 comes from the
   /// uploader on success. FileName holds the name typed in the dialog, not the file path. ExtName
   /// is the picked file's extension with its leading dot.
   /// </summary>
   public class UploadAttatchmentResult
   {
      public bool Suc;
      public string FileName;
      public string Md5;
      public string ExtName;
   }

   public partial class UploadAttatchmentWindow
   {
       private readonly AttatchmentUploader _uploader;
       private UploadAttatchmentResult _ret;

       /// <summary>
       /// _systemChanged is raised while code writes NameTextBox, so the text-changed handler can
       /// tell that write from typing. _userChanged records that the user has typed a name, which
       /// stops later file picks from overwriting it.
       /// </summary>
       private bool _systemChanged = false;
       private bool _userChanged = false;

      public UploadAttatchmentWindow()
      {
         InitializeComponent();
         _uploader = new AttatchmentUploader();
         _uploader.UploadStep += _uploader_UploadStep;
         _uploader.UploadProgress += _uploader_UploadProgress;
         _uploader.UploadCompleted += _uploader_UploadCompleted;
      }

      /// <summary>
      /// Failed shows the uploader's message when it has one and a generic text otherwise; any
      /// other result is treated as a cancellation. In every case the file panel comes back and the
      /// progress panel hides, so a failed or cancelled upload can be retried from the same window.
      /// </summary>
      private void _uploader_UploadCompleted(AttatchmentUploader.UploadResultType action, string errorMessage, string md5)
      {
         String info;
         if (action == AttatchmentUploader.UploadResultType.Successed)
         {
            _ret.Suc = true;
            _ret.Md5 = md5;
            info = "上传成功。";
            // On success the window closes first, so the toast is shown without this window as
            // owner.
            Close();
            Toaster.Toast(info, null, false, 0, 0, PlacementMode.Center, 2000);
         }
         else if (action == AttatchmentUploader.UploadResultType.Failed)
         {
            if (!string.IsNullOrWhiteSpace(errorMessage))
               info = string.Format("{0}", errorMessage);
            else
               info = "上传失败。\r\n";
            Toaster.Toast(this, info, false, 0, 0, PlacementMode.Center, 2000);
         }
         else
         {
            info = "上传操作取消。";
            Toaster.Toast(this, info, false, 0, 0, PlacementMode.Center, 2000);
         }
         FileDesBorder.Visibility = Visibility.Visible;
         ProgressGird.Visibility = Visibility.Collapsed;
      }

      void _uploader_UploadProgress(double progress)
      {
         UploadProgressBar.Value = progress;
         // The P format multiplies by 100, so progress is expected as a fraction: 0.5 is shown as
         // 50.00 % (spacing depends on culture).
         ProgressTextBlock.Text = string.Format("{0:P}", progress);
      }

      void _uploader_UploadStep(string step)
      {
         HintTextBlock.Text = step;
      }

      private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         DragMove();
      }

      /// <summary>
      /// _ret is created only here, so the window must be opened through this method, because OnOk,
      /// OnSelectFile and OnCancel write into _ret. If building or showing the window throws, the
      /// caller gets a fresh result whose Suc is false.
      /// </summary>
      public static UploadAttatchmentResult Show()
      {
         try
         {
            var win = new UploadAttatchmentWindow
            {
               Owner = Application.Current.MainWindow,
               _ret = new UploadAttatchmentResult()
            };
            win.ShowDialog();
            return win._ret;
         }
         catch (Exception ex)
         {
            Toaster.Toast("出现异常：" + ex.Message, null, false, 0, 0, PlacementMode.Center, 2000);
            LogHelper.WriteException(ex);
            return new UploadAttatchmentResult();
         }
      }

      /// <summary>
      /// The checks run in order, and the first failure toasts and returns with nothing changed.
      /// The name must be non-empty, within MaxCourseNameCount after trimming and made of allowed
      /// characters. The file must be chosen, exist and be no larger than MaxAttatchmentFileLength.
      /// </summary>
      private void OnOk(object sender, RoutedEventArgs e)
      {
         var name = NameTextBox.Text.Trim();
         if (string.IsNullOrWhiteSpace(name))
         {
            ToastMessage("名称不能为空。");
            return;
         }
         if (name.Count() > SiteConst.MaxCourseNameCount)
         {
            ToastMessage("名称长度超过限制。");
            return;
         }

         if (!FunConst.CheckPlanDesignNameValid(name))
         {
            ToastMessage("名称只能是英文、中文、数字及\"_\"组成。");
            return;
         }

         var fileName = FileTextBlock.Text.Trim();
         if (string.IsNullOrWhiteSpace(fileName))
         {
            ToastMessage("请选择要上传的文件。");
            return;
         }

         if (!File.Exists(fileName))
         {
            ToastMessage("找不到上传的文件。");
            return;
         }

         // Reading the length can throw, for example if the file vanished after the existence
         // check; the catch turns that into a toast instead of letting it escape the click
         // handler.
         try
         {
            var file = new FileInfo(fileName);
            if (file.Length > SiteConst.MaxAttatchmentFileLength)
            {
               ToastMessage("上传的文件不能超过10MB。");
               return;
            }
         }
         catch (Exception ex)
         {
            ToastMessage("检查文件大小时出现异常。" + ex.Message);
            return;
         }
         // The display name is stored before the upload starts, so the caller receives it
         // alongside Md5 once completion sets Suc.
         _ret.FileName = name;

         // The window swaps to the progress panel before starting; the completion handler swaps
         // back.
         FileDesBorder.Visibility = Visibility.Collapsed;
         ProgressGird.Visibility = Visibility.Visible;

         _uploader.Upload(name, fileName);
      }

      private void OnCancel(object sender, RoutedEventArgs e)
      {
         _ret.Suc = false;
         Close();
      }

      private void OnCancelUpload(object sender, RoutedEventArgs e)
      {
         // This only asks the uploader to stop; the completion handler, not this method, restores
         // the panels and shows the outcome.
         _uploader.CancelUpload();
      }

      private void OnSelectFile(object sender, RoutedEventArgs e)
      {
         try
         {
            var fileName = FileFilterDialog.OpenPlan("选择文件", "所有文件|*.*");


            if (!string.IsNullOrWhiteSpace(fileName))
            {
               FileTextBlock.Text = fileName;

               // Path.GetExtension keeps the dot, so C:\docs\notes.pdf gives .pdf here while the
               // suggested name below becomes notes.
               _ret.ExtName = Path.GetExtension(fileName);

               if(_userChanged==false){
                 var newName = Path.GetFileNameWithoutExtension(fileName);
                  // The flag brackets the programmatic write so that NameTextBox_OnTextChanged
                  // does not count it as user input.
                  _systemChanged = true;
                  NameTextBox.Text = newName; 
                  _systemChanged=false;
               }
              
            }
         }
         catch (Exception ex)
         {
            LogHelper.Write(ex);
         }
      }

      private void NameTextBox_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
      {

          // Any change not made under _systemChanged counts as typing. Emptying the box clears the
          // flag, so the next picked file can fill in the name again.
          if(_systemChanged == false){
               _userChanged = true;
          }

          if(NameTextBox.Text.Any() == false){
              _userChanged = false;
          }
          
         // This counts the untrimmed text, while OnOk checks the trimmed name. Were the limit 30,
         // 32 characters would show 还能输入-2字 in red.
         var remainCount = SiteConst.MaxCourseNameCount - NameTextBox.Text.Length;
         RemainCountTextBlock.Text = "还能输入" + remainCount + "字";
         if (remainCount >= 0)
         {
            NameTextBox.Foreground =
                  new SolidColorBrush(new Color { A = 255, R = 99, G = 99, B = 99 });
            RemainCountTextBlock.Foreground =
                  new SolidColorBrush(new Color { A = 255, R = 99, G = 99, B = 99 });
         }
         else
         {
            NameTextBox.Foreground = new SolidColorBrush(Colors.Red);
            RemainCountTextBlock.Foreground = new SolidColorBrush(Colors.Red);
         }
      }

      private void ToastMessage(string msg)
      {
        Toaster.Toast(this, msg, false, 0, 0, PlacementMode.Center, 2000);
        }
   }
}
