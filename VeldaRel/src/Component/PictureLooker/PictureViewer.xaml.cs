/*
 * Shows an image inside a button so the owning view can bind a picture, switch click handling on
 * or off, and be told of clicks through a bubbling Preview routed event. Change callbacks copy the
 * ImageSource and IsClickEnabled values onto the named LookImage and ImageButton elements, and the
 * size limits pass straight through to LookImage.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VeldaRel.Component.PictureLooker
{
    public partial class PictureViewer
    {
        public PictureViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These are plain CLR pass-throughs, not dependency properties, so they can be set from
        /// code or XAML but cannot be the target of a binding.
        /// </summary>
        public double MaxImageWidth
        {
            get { return LookImage.MaxWidth; }
            set { LookImage.MaxWidth = value; }
        }

        public double MaxImageHeight
        {
            get { return LookImage.MaxHeight; }
            set { LookImage.MaxHeight = value; }
        }

        /// <summary>
        /// WPF does not call the change callback for the default null, so LookImage keeps its XAML
        /// source until a value is assigned.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
             DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(PictureViewer), new PropertyMetadata(null, OnImageSourceChanged));


        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }


        private static void OnImageSourceChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender!=null && sender is PictureViewer)
            {
                var picture = (PictureViewer)sender;
                picture.LookImage.Source = (ImageSource)args.NewValue;
            }
        }

        /// <summary>
        /// Likewise, the default true is never pushed to ImageButton; only a later assignment
        /// changes its IsEnabled.
        /// </summary>
        public static readonly DependencyProperty IsClickEnabledProperty =
            DependencyProperty.Register("IsClickEnabled", typeof(bool), typeof(PictureViewer), new PropertyMetadata(true, OnIsClickEnabledChanged));

        public bool IsClickEnabled
        {
            get { return (bool)GetValue(IsClickEnabledProperty); }
            set { SetValue(IsClickEnabledProperty, value); }
        }

        private static void OnIsClickEnabledChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender!=null && sender is PictureViewer)
            {
                var picture = (PictureViewer)sender;
                picture.ImageButton.IsEnabled = (bool) args.NewValue;
            }
        }


        public static readonly RoutedEvent PreviewEvent = EventManager.RegisterRoutedEvent("Preview",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PictureViewer));

        [Description("点击预览")]
        public event RoutedEventHandler Preview
        {
            add { AddHandler(PreviewEvent, value); }
            remove { RemoveHandler(PreviewEvent, value); }
        }

        public void OnPreview(object sender)
        {
            // The given object becomes the event's source, so the click path lets listeners see
            // which image was clicked.
            var preview = new RoutedEventArgs(PreviewEvent, sender);
            RaiseEvent(preview);
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            // Marking the original click as handled stops it from bubbling on, so ancestors see
            // only the Preview event.
            e.Handled = true;
            OnPreview(ImageSource);
        }
    }
}
