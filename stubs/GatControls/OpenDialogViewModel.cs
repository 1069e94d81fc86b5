// Stand-in for Gat.Controls' OpenDialogViewModel (not served by any package registry): only the members VeldaRel uses.
using System.Collections.ObjectModel;
using System.Windows;

namespace Gat.Controls
{
    /// <summary>
    /// Settings and result of one OpenDialogView: set the captions and filters, then Show().
    /// </summary>
    public class OpenDialogViewModel : OpenDialogViewModelBase
    {
        private readonly OpenDialogView _view;

        internal OpenDialogViewModel(OpenDialogView view)
        {
            _view = view;
            DateFormat = ISO8601_DateFormat;
            StartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Extension lists such as ".jpg;.png"; an empty one shows every file.
        /// </summary>
        public ObservableCollection<string> FileFilterExtensions { get; set; }
        public string SelectedFileFilterExtension { get; set; }
        public string DateFormat { get; set; }
        public string Caption { get; set; }
        public string OpenText { get; set; }
        public string SaveText { get; set; }
        public string CancelText { get; set; }
        public string NameText { get; set; }
        public string SizeText { get; set; }
        public string TypeText { get; set; }
        public string DateText { get; set; }
        public string FileNameText { get; set; }
        public string FileFilterText { get; set; }
        public bool IsDirectoryChooser { get; set; }
        public bool IsSaveDialog { get; set; }
        public Window Owner { get; set; }
        public WindowStartupLocation StartupLocation { get; set; }

        /// <summary>
        /// The path chosen when Show() returned true.
        /// </summary>
        public string SelectedFilePath { get; internal set; }

        /// <summary>
        /// Shows the dialog modally; true when a path was chosen.
        /// </summary>
        public bool? Show()
        {
            var window = new Window
            {
                Title = Caption,
                Owner = Owner,
                WindowStartupLocation = StartupLocation,
                Width = 640,
                Height = 480,
                Content = _view
            };
            _view.Open(window);
            return window.ShowDialog();
        }
    }
}
