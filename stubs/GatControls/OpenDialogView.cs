// Stand-in for Gat.Controls' OpenDialogView (not served by any package registry): a plain folder browser for choosing a file to open or save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Gat.Controls
{
    /// <summary>
    /// Lists the drives, or one folder's subfolders and the files its filter lets through; its DataContext is the
    /// OpenDialogViewModel that shows it.
    /// </summary>
    public class OpenDialogView : UserControl
    {
        private readonly ListView _entries = new ListView();
        private readonly TextBlock _folderText = new TextBlock { Margin = new Thickness(4) };
        private readonly TextBlock _fileNameLabel = new TextBlock { Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBox _fileName = new TextBox { Margin = new Thickness(4) };
        private readonly TextBlock _filterLabel = new TextBlock { Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
        private readonly ComboBox _filter = new ComboBox { Margin = new Thickness(4) };
        private readonly Button _ok = new Button { Margin = new Thickness(4), MinWidth = 80, IsDefault = true };
        private readonly Button _cancel = new Button { Margin = new Thickness(4), MinWidth = 80, IsCancel = true };
        private Window _window;
        private string _folder;

        public OpenDialogView()
        {
            DataContext = new OpenDialogViewModel(this);

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Add(grid, _folderText, 0, 0, 3);
            Add(grid, _entries, 1, 0, 3);
            Add(grid, _fileNameLabel, 2, 0, 1);
            Add(grid, _fileName, 2, 1, 1);
            Add(grid, _ok, 2, 2, 1);
            Add(grid, _filterLabel, 3, 0, 1);
            Add(grid, _filter, 3, 1, 1);
            Add(grid, _cancel, 3, 2, 1);
            Content = grid;

            _entries.MouseDoubleClick += (s, e) => OpenEntry(_entries.SelectedItem as Entry);
            _entries.SelectionChanged += (s, e) =>
            {
                var entry = _entries.SelectedItem as Entry;
                if (entry != null && entry.IsFolder == ViewModel.IsDirectoryChooser)
                    _fileName.Text = entry.Name;
            };
            _filter.SelectionChanged += (s, e) =>
            {
                ViewModel.SelectedFileFilterExtension = _filter.SelectedItem as string;
                ShowFolder(_folder);
            };
            _ok.Click += (s, e) => Choose();
        }

        private OpenDialogViewModel ViewModel
        {
            get { return (OpenDialogViewModel)DataContext; }
        }

        private static void Add(Grid grid, UIElement element, int row, int column, int columnSpan)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            Grid.SetColumnSpan(element, columnSpan);
            grid.Children.Add(element);
        }

        internal void Open(Window window)
        {
            var vm = ViewModel;
            _window = window;
            var columns = new GridView();
            columns.Columns.Add(new GridViewColumn { Header = vm.NameText, DisplayMemberBinding = new Binding("Name"), Width = 260 });
            columns.Columns.Add(new GridViewColumn { Header = vm.SizeText, DisplayMemberBinding = new Binding("Size") });
            columns.Columns.Add(new GridViewColumn { Header = vm.TypeText, DisplayMemberBinding = new Binding("Type") });
            columns.Columns.Add(new GridViewColumn { Header = vm.DateText, DisplayMemberBinding = new Binding("Date") });
            _entries.View = columns;
            _fileNameLabel.Text = vm.FileNameText;
            _filterLabel.Text = vm.FileFilterText;
            _ok.Content = vm.IsSaveDialog ? vm.SaveText : vm.OpenText;
            _cancel.Content = vm.CancelText;
            _filter.ItemsSource = vm.FileFilterExtensions;
            _filter.SelectedItem = vm.SelectedFileFilterExtension;
            ShowFolder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        }

        /// <summary>
        /// A null folder lists the ready drives.
        /// </summary>
        private void ShowFolder(string folder)
        {
            _folder = folder;
            _folderText.Text = folder;
            var entries = new List<Entry>();
            try
            {
                if (folder == null)
                {
                    entries.AddRange(DriveInfo.GetDrives().Where(d => d.IsReady)
                        .Select(d => new Entry { Name = d.Name, Path = d.RootDirectory.FullName, IsFolder = true }));
                }
                else
                {
                    entries.Add(new Entry { Name = "..", Path = System.IO.Path.GetDirectoryName(folder), IsFolder = true });
                    var dir = new DirectoryInfo(folder);
                    entries.AddRange(dir.GetDirectories().Select(d => new Entry
                    {
                        Name = d.Name, Path = d.FullName, IsFolder = true, Date = d.LastWriteTime.ToString(ViewModel.DateFormat)
                    }));
                    if (!ViewModel.IsDirectoryChooser)
                    {
                        entries.AddRange(dir.GetFiles().Where(f => Matches(f.Extension)).Select(f => new Entry
                        {
                            Name = f.Name, Path = f.FullName, Size = (f.Length + 1023) / 1024 + " KB", Type = f.Extension,
                            Date = f.LastWriteTime.ToString(ViewModel.DateFormat)
                        }));
                    }
                }
            }
            catch (Exception)
            {
                // An unreadable folder lists only the way back up.
            }
            _entries.ItemsSource = entries;
        }

        private bool Matches(string extension)
        {
            var filter = ViewModel.SelectedFileFilterExtension;
            return string.IsNullOrEmpty(filter)
                || filter.Split(';').Any(f => string.Equals(f, extension, StringComparison.OrdinalIgnoreCase));
        }

        private void OpenEntry(Entry entry)
        {
            if (entry == null)
                return;
            if (entry.IsFolder)
                ShowFolder(entry.Path);
            else
                Choose();
        }

        private void Choose()
        {
            var vm = ViewModel;
            if (string.IsNullOrWhiteSpace(_fileName.Text))
            {
                if (!vm.IsDirectoryChooser || _folder == null)
                    return;
                vm.SelectedFilePath = _folder;
            }
            else
            {
                var path = _folder == null ? _fileName.Text : System.IO.Path.Combine(_folder, _fileName.Text);
                if (vm.IsDirectoryChooser ? !Directory.Exists(path) : !vm.IsSaveDialog && !File.Exists(path))
                    return;
                vm.SelectedFilePath = path;
            }
            _window.DialogResult = true;
        }

        public class Entry
        {
            public string Name { get; set; }
            public string Path { get; set; }
            public bool IsFolder { get; set; }
            public string Size { get; set; }
            public string Type { get; set; }
            public string Date { get; set; }
        }
    }
}
