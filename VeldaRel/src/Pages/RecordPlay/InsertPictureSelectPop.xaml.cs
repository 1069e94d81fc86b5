/*
 * Offers image actions such as photo, picture, screen capture, PPT import, background and
 * watermark. Each click handler only records the choice in _type and calls Hide. InsertImage is
 * raised later, from the handler on ContentPopup()'s Closed event, after which _type is reset to
 * None. Closing without a choice raises nothing, and SetWhiteboardMode decides which of three
 * options are visible.
 */
using VeldaRel.Control;
using System.Windows.Controls;
using System.Windows;
using VeldaRel.Pages.Whiteboard;
using Telerik.Windows.Controls;

namespace VeldaRel.Pages.RecordPlay {
    public delegate void InsertImageEventHandle(ImageAction action);

    public partial class InsertPictureSelectPop : PopUserControl {
        /// <summary>
        /// Pending choice. None means there is nothing to report when the popup closes.
        /// </summary>
        private ImageAction _type = ImageAction.None;

        public InsertPictureSelectPop() {
            InitializeComponent();
            // Delivery of every choice depends on this subscription, because no click handler
            // raises InsertImage itself.
            ContentPopup().Closed += ContentPopup_Closed;
        }

        /// <summary>
        /// Removes the Closed subscription when the object is finalized.
        /// </summary>
        ~InsertPictureSelectPop() {
            ContentPopup().Closed -= ContentPopup_Closed;
        }

        /// <summary>
        /// Course shows all three buttons, and Template hides only PPT import. The four listed
        /// modes hide all three. Any other mode leaves their visibility as it was before.
        /// </summary>
        public void SetWhiteboardMode(WhiteboardMode mode) {
            switch (mode) {
                case WhiteboardMode.Course:
                    BackgroundButton.Visibility = Visibility.Visible;
                    WatermarkButton.Visibility = Visibility.Visible;
                    ImportPptButton.Visibility = Visibility.Visible;
                    break;

                case WhiteboardMode.Template:
                    BackgroundButton.Visibility = Visibility.Visible;
                    WatermarkButton.Visibility = Visibility.Visible;
                    ImportPptButton.Visibility = Visibility.Collapsed;
                    break;

                case WhiteboardMode.Annotation://批注
                case WhiteboardMode.AddQuestion://练习
                case WhiteboardMode.Answer://作业
                case WhiteboardMode.AcivityExplain://文化讲解
                    BackgroundButton.Visibility = Visibility.Collapsed;
                    WatermarkButton.Visibility = Visibility.Collapsed;
                    ImportPptButton.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        public event InsertImageEventHandle InsertImage;
        protected virtual void OnInsertImage(ImageAction action) {
            if (InsertImage != null)
                InsertImage(action);
        }

        /// <summary>
        /// Records the choice only; it is reported when the popup closes.
        /// </summary>
        private void OnPhoto(object sender, RoutedEventArgs e) {
           _type = ImageAction.Photo;
            Hide();
        }

        private void OnInsertPicture(object sender, RoutedEventArgs e) {
            _type = ImageAction.InsertPicture;
            Hide();
        }

        private void OnScreenCapture(object sender, RoutedEventArgs e) {
            _type = ImageAction.ScreenCapture;
            Hide();
        }
        private void OnScreenCapture2(object sender, RoutedEventArgs e)
        {
            _type = ImageAction.ScreenCapture2;
            Hide();
        }

        private void OnImportPpt(object sender, RoutedEventArgs e)
        {
            _type = ImageAction.ImportPpt;
            Hide();
        }

        private void OnInsertBackground(object sender, RoutedEventArgs e) {
            _type = ImageAction.Background;
            Hide();
        }

        private void OnWatermark(object sender, RoutedEventArgs e) {
            _type = ImageAction.Watermark;
            Hide();
        }

        /// <summary>
        /// For example, clicking Watermark and then closing raises InsertImage(Watermark) once. The
        /// reset to None means a later close with no click raises nothing.
        /// </summary>
        private void ContentPopup_Closed(object sender, System.EventArgs e) {
            if (_type == ImageAction.None)
                return;

            OnInsertImage(_type);
            _type = ImageAction.None;
        }
    }
}
