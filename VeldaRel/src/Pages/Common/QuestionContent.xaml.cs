/*
 * A question display control whose ContainTitle dependency property shows or collapses the title
 * grid. It passes image size limits and Preview event subscriptions straight through to its
 * PictureViewer.
 */
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business;

namespace VeldaRel.Pages.Common
{
	/// <summary>
	/// QuestionContent.xaml 的交互逻辑
	/// </summary>
	public partial class QuestionContent
    {
        public QuestionContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is false, and the callback only fires on a change. Until ContainTitle is set
        /// to true, the title grid keeps the visibility given in XAML.
        /// </summary>
        public static readonly DependencyProperty ContainTitleProperty = DependencyProperty.Register("ContainTitle", typeof(bool), typeof(QuestionContent), new PropertyMetadata(default(bool), OnContainTitleChanged));

		public double MaxImageWidth
		{
			get { return PictureViewer.MaxWidth; }
			set { PictureViewer.MaxWidth = value; }
		}

		public double MaxImageHeight
		{
			get { return PictureViewer.MaxHeight; }
			set { PictureViewer.MaxHeight = value; }
		}

		public bool ContainTitle
        {
            get { return (bool)GetValue(ContainTitleProperty); }
            set { SetValue(ContainTitleProperty, value); }
        }

        private static void OnContainTitleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is QuestionContent)
            {
                var control = (QuestionContent)sender;
                // False collapses the title grid, so it takes no layout space, rather than just
                // hiding it.
                control.QuestionTitleGrid.Visibility = ((bool)args.NewValue) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

		/// <summary>
		/// Subscriptions are forwarded directly to PictureViewer, and this control keeps no handler
		/// list of its own.
		/// </summary>
		public event RoutedEventHandler Preview
		{
			add { PictureViewer.Preview += value; }
			remove { PictureViewer.Preview -= value; }
		}
	}
}
