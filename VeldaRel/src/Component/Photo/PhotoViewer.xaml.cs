using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Config;
using VeldaRel.Log;

namespace VeldaRel.Component.Photo
{
    /// <summary>
    /// Full-screen camera preview with a take-photo and a cancel button. Both end in PhotoFinish;
    /// the caller then removes the viewer, which releases the camera.
    /// </summary>
    public partial class PhotoViewer
    {
        public event PhotoFinishEventHandle PhotoFinish;

        public PhotoViewer()
        {
            InitializeComponent();
            Unloaded += (s, e) => Camera.Dispose();
        }

        public static bool HadVideoCapture()
        {
            return CameraHost.HasDriver();
        }

        /// <summary>
        /// Picks the camera chosen in the settings; called before the viewer is shown.
        /// </summary>
        public void Init()
        {
            Camera.CameraIndex = CameraConfig.Instance().CameraIndex;
        }

        /// <summary>
        /// For a student in class: the next change of the class state ends the shot as a cancel.
        /// </summary>
        public void SetInClassBindingEvent()
        {
            DradarelInClassStudent.Instance().InClassStateChanged += PhotoViewer_InClassStateChanged;
        }

        private int PhotoViewer_InClassStateChanged(DradarelInClassStudent inclassStudent, string inclassGuid, DradarelInClassState state, int code, string errorDescription)
        {
            DradarelInClassStudent.Instance().InClassStateChanged -= PhotoViewer_InClassStateChanged;
            OnPhotoFinish(false, null);
            return 0;
        }

        private void OnTakePhoto(object sender, RoutedEventArgs e)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bmp");
            BitmapImage image = null;
            try
            {
                if (Camera.SaveFrame(file))
                {
                    image = BitmapImageLoader.CreateNoPosition(file);
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
            OnPhotoFinish(image != null, image);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            OnPhotoFinish(false, null);
        }

        protected virtual void OnPhotoFinish(bool ok, BitmapImage image)
        {
            PhotoFinish?.Invoke(ok, image);
        }
    }
}
