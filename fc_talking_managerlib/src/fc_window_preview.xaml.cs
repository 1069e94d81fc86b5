using System.Windows;
using System.Windows.Input;
using fc_talking_manager_org_datalib;

namespace fc_talking_managerlib
{
	/// <summary>
	/// Shows a picture of the chat at full size; a click closes it.
	/// </summary>
	public partial class fc_window_preview : Window
	{
		public delegate void OnCloseWindowDelegate(fc_window_preview winObj);
		public event OnCloseWindowDelegate OnCloseWindow;

		public fc_window_preview(MyImage image)
		{
			InitializeComponent();
			Title = image.orgName;
			imgPreview.Source = image.Source;
		}

		/// <summary>
		/// An owner that listens to OnCloseWindow closes the window itself.
		/// </summary>
		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (OnCloseWindow != null)
			{
				OnCloseWindow(this);
				return;
			}
			Close();
		}
	}
}
