/*
 * A popup that offers image-related actions, such as photo, picture file, two screen capture
 * options, PPT import, background and watermark. A button click only records the chosen action and
 * hides the popup. The popup's Closed handler then raises InsertImage with that action and resets
 * it. SetWhiteboardMode decides which of the background, watermark and PPT buttons are shown.
 */
using System;
using System.Windows;
using VeldaRel.Component.Control;
using VeldaRel.Views.Common.Whiteboard;

namespace VeldaRel.Views.Common.Record
{
    public partial class InsertPictureSelectPop : PopUserControl
    {
        /// <summary>
        /// None means no action is waiting; any other value is raised once when the popup closes.
        /// </summary>
        private ImageAction _type = ImageAction.None;

        public InsertPictureSelectPop()
        {
            InitializeComponent();
            // The event is raised on Closed rather than in the click handlers, so subscribers run
            // only after the popup has gone.
            ContentPopup().Closed += new EventHandler(ContentPopup_Closed);
        }

        ~InsertPictureSelectPop()
        {
            ContentPopup().Closed -= new EventHandler(ContentPopup_Closed);
        }

        /// <summary>
        /// Course shows all three buttons, Template hides only PPT import, and the four
        /// annotation-style modes hide all three. Any other mode leaves visibility as it was.
        /// </summary>
        public void SetWhiteboardMode(WhiteboardMode mode)
        {
            switch (mode)
            {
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
                case WhiteboardMode.Annotation:
                case WhiteboardMode.AddQuestion:
                case WhiteboardMode.Answer:
                case WhiteboardMode.AcivityExplain:
                    BackgroundButton.Visibility = Visibility.Collapsed;
                    WatermarkButton.Visibility = Visibility.Collapsed;
                    ImportPptButton.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        public event InsertImageEventHandle InsertImage;

        protected virtual void OnInsertImage(ImageAction action)
        {
            // Taking a local copy avoids calling a handler list that was emptied after the null
            // check.
            InsertImageEventHandle handle = InsertImage;
            if (handle != null) handle(action);
        }

        private void OnPhoto(object sender, RoutedEventArgs e)
        {
            _type = ImageAction.Photo;
            Hide();
        }

        private void OnInsertPicture(object sender, RoutedEventArgs e)
        {
            _type = ImageAction.InsertPicture;
            Hide();
        }

        private void OnScreenCapture(object sender, RoutedEventArgs e)
        {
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

        private void OnInsertBackground(object sender, RoutedEventArgs e)
        {
            _type = ImageAction.Background;
            Hide();
        }

        private void OnWatermark(object sender, RoutedEventArgs e)
        {
            _type = ImageAction.Watermark;
            Hide();
        }

        private void ContentPopup_Closed(object sender, EventArgs e)
        {
            // A close with no button clicked, such as a dismiss, raises nothing.
            if (_type == ImageAction.None) return;
            OnInsertImage(_type);
            // The reset stops a later close without a new choice from raising the same action
            // again.
            _type = ImageAction.None;
        }
    }
}
