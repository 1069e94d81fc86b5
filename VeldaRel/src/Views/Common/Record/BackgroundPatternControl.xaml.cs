/*
 * Inline picker for a page background from system boards, solid colors or a user image, with each
 * choice reported through BackgroundPatternChanged. Init rebuilds the page count of both paged
 * lists and reopens each one at the page last shown, which is kept in _systemIndex and
 * _solidIndex. Selecting a board builds a pattern and raises the event, then clears the selection
 * so that the same board can be chosen again. A null pattern means no choice was made, as when the
 * file dialog is cancelled, the backdrop is clicked or building the pattern fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.Record
{
    public partial class BackgroundPatternControl
    {
        /// <summary>
        /// These page indexes are updated on every page change and outlive Init, so calling Init
        /// again returns each list to the page the user last viewed.
        /// </summary>
        private int _systemIndex = 0;
        private int _solidIndex = 0;

        public BackgroundPatternControl()
        {
            this.InitializeComponent();
        }

        public void Init()
        {
            int systemBoardCount = BoardConst.GetSystemBoardCount();
            int systemPageCount = (systemBoardCount + SiteConst.OnePageSystemBoardCount - 1) / SiteConst.OnePageSystemBoardCount;
            this.SystemFlipListBox.Init(systemPageCount, _systemIndex);

            int solidBoardCount = BoardConst.GetSolidColorBoardCount();
            int solidPageCount = (solidBoardCount + SiteConst.OnePageSolidColorBoardCount - 1) / SiteConst.OnePageSolidColorBoardCount;
            this.SolidFlipListBox.Init(solidPageCount, _solidIndex);
        }

        private void OnNewBackgroundPattern(object sender, RoutedEventArgs e)
        {
            // The control collapses before the file dialog opens, so subscribers get an event
            // whether or not a file is picked.
            this.Visibility = Visibility.Collapsed;
            string filePath = FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
            if (string.IsNullOrWhiteSpace(filePath))
            {
                // A cancelled dialog is reported as null, which tells listeners that the picker
                // closed without a choice.
                this.OnBackgroundPatternChanged(null);
            }
            else
            {
                BackgroundPattern pattern = new BackgroundPattern
                {
                    Type = BackgroundPatternType.User,
                    PicUrl = filePath
                };
                this.OnBackgroundPatternChanged(pattern);
            }
        }

        private void SystemListBox_OnPageSelectionChanged(int index)
        {
            _systemIndex = index;
            this.SystemFlipListBox.ItemsSource = BoardConst.GetSystemBoard(index, SiteConst.OnePageSystemBoardCount);
        }

        private void SystemFlipListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (BackgroundBoard)this.SystemFlipListBox.SelectedItem;
            // Setting SelectedIndex to -1 below raises SelectionChanged again with no selected
            // item, and that second call ends here.
            if (item == null)
            {
                return;
            }
            try
            {
                var pattern = new BackgroundPattern
                {
                    Type = BackgroundPatternType.System,
                    Pattern = item.Pattern
                };
                this.OnBackgroundPatternChanged(pattern);
                // Clearing the selection lets a later click on the same board raise
                // SelectionChanged again.
                this.SystemFlipListBox.SelectedIndex = -1;
            }
            catch (Exception exception)
            {
                LogHelper.WriteException(exception);
                this.OnBackgroundPatternChanged(null);
            }
        }

        private void SolidListBox_OnPageSelectionChanged(int index)
        {
            _solidIndex = index;
            this.SolidFlipListBox.ItemsSource = BoardConst.GetSolidColorBoard(index, SiteConst.OnePageSolidColorBoardCount);
        }

        private void SolidFlipListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (BackgroundBoard)this.SolidFlipListBox.SelectedItem;
            // Solid boards follow the same select-and-clear cycle as system boards, but the
            // pattern carries the board's Color rather than its Pattern.
            if (item == null)
            {
                return;
            }
            try
            {
                var pattern = new BackgroundPattern
                {
                    Type = BackgroundPatternType.Solid,
                    Color = item.Color
                };
                this.OnBackgroundPatternChanged(pattern);
                this.SolidFlipListBox.SelectedIndex = -1;
            }
            catch (Exception exception)
            {
                LogHelper.WriteException(exception);
                this.OnBackgroundPatternChanged(null);
            }
        }

        public event BackgroundPatternChangedEventHandle BackgroundPatternChanged;

        protected virtual void OnBackgroundPatternChanged(BackgroundPattern pattern)
        {
            BackgroundPatternChangedEventHandle handle = BackgroundPatternChanged;
            if (handle != null) handle(pattern);
        }

        /// <summary>
        /// Mouse and stylus presses on the outer area both count as dismissing the picker without a
        /// choice.
        /// </summary>
        private void Whole_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OnBackgroundPatternChanged(null);
        }

        private void Whole_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            this.OnBackgroundPatternChanged(null);
        }

        private void Content_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from bubbling further, so an ancestor handler
            // such as Whole's, if Content sits inside it, does not read the press as a dismissal.
            e.Handled = true;
        }

        private void Content_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }
    }
}
