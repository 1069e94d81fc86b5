/*
 * Presents a question's correct answer in a user control that hosts a PictureViewer. MaxImageWidth
 * and MaxImageHeight pass straight through to the viewer's size limits, and the ShowAnswerTitle
 * dependency property, true by default, shows or collapses the title grid. When the viewer raises
 * its preview event with a BitmapImage, the control re-raises it as LookPicture so a host can open
 * the picture.
 */
namespace VeldaRel.Pages.Common
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    using Business.ViewModel;
    using Component.PictureLooker;
    using VeldaRel.Pages.Student.WrongQuestion;
	using Log;
	using Business;
	using Business.Params;
	using Business.Model;



	/// <summary>
	/// QuestionCorrectAnswer.xaml 的交互逻辑
	/// </summary>
	public partial class QuestionCorrectAnswer : UserControl
    {
        public QuestionCorrectAnswer()
        {
            this.InitializeComponent();
        }

        public double MaxImageWidth
        {
            get
            {
                return this.PictureViewer.MaxWidth;
            }
            set
            {
                this.PictureViewer.MaxWidth = value;
            }
        }

        public double MaxImageHeight
        {
            get
            {
                return this.PictureViewer.MaxHeight;
            }
            set
            {
                this.PictureViewer.MaxHeight = value;
            }
        }
        public bool ShowAnswerTitle
        {
            get
            {
                return (bool)GetValue(ShowAnswerTitleProperty);
            }
            set
            {
                SetValue(ShowAnswerTitleProperty, value);
            }
        }


        public static readonly DependencyProperty ShowAnswerTitleProperty =
            DependencyProperty.Register("ShowAnswerTitle", typeof(bool), typeof(QuestionCorrectAnswer), new PropertyMetadata(true, OnShowAnswerTitleChanged));


        /// <summary>
        /// WPF runs this only when the value actually changes, so the default of true leaves
        /// AnswerTitleGrid as the XAML sets it. True maps to Visible and false to Collapsed.
        /// </summary>
        private static void OnShowAnswerTitleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is QuestionCorrectAnswer)
            {
                var s = (QuestionCorrectAnswer)sender;
                var visible = (bool)args.NewValue;
                if (visible)
                {
                    s.AnswerTitleGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    s.AnswerTitleGrid.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The preview is ignored when the sender is not a PictureViewer or its source is not a
        /// BitmapImage, for example some other ImageSource type or none at all.
        /// </summary>
        private void PictureViewer_OnPreview(object sender, RoutedEventArgs e)
        {
            var pic = sender as PictureViewer;
            if (pic == null) return;
            BitmapImage image = pic.ImageSource as BitmapImage;
            if (image == null) return;
            OnLookPicture(image);
        }

        public event LookPictureEventHandle LookPicture;

        /// <summary>
        /// Copying the event to a local first means a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnLookPicture(BitmapImage image)
        {
            var handle = LookPicture;
            if (handle != null) handle(image);
        }
    }
}
