/*
 * Popup for choosing a page background: either a built-in system board, a solid color board, or a
 * user picture from disk. Init works out how many pages each paged list needs and starts both
 * lists at page 0. When a list's page changes, the matching page of boards is loaded from
 * BoardConst. Picking a picture hides the popup first and then raises BackgroundPatternChanged
 * with a User pattern that carries the file path.
 */
using System.Windows;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using VeldaRel.Views.Common;
using VeldaRel.Views.Common.Record;

namespace VeldaRel.Pages.RecordPlay
{
    public partial class BackgroundPatternPop
    {
        private int _systemPageIndex = 0;
        private int _solidPageIndex = 0;

        public BackgroundPatternPop()
        {
            this.InitializeComponent();
        }

        public void Init()
        {
            int systemBoardCount = BoardConst.GetSystemBoardCount();
            // Ceiling division, so a partly filled last page still counts: 25 boards at 12 per
            // page gives (25 + 11) / 12 = 3 pages, while 0 boards gives 0 pages.
            int systemPageCount = (systemBoardCount + SiteConst.OnePageSystemBoardCount - 1) / SiteConst.OnePageSystemBoardCount;
            this.SystemFlipListBox.Init(systemPageCount, 0);
            
            int solidBoardCount = BoardConst.GetSolidColorBoardCount();
            int solidPageCount = (solidBoardCount + SiteConst.OnePageSolidColorBoardCount - 1) / SiteConst.OnePageSolidColorBoardCount;
            this.SolidFlipListBox.Init(solidPageCount, 0);
        }

        private void OnNewBackgroundPattern(object sender, RoutedEventArgs e)
        {
            // The popup is hidden before the modal file dialog opens, and it stays hidden whether
            // or not a file is chosen.
            this.Hide();
            string filePath = FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
            // A cancelled or blank selection ends here, so no event is raised and subscribers see
            // no change.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }
            BackgroundPattern pattern = new BackgroundPattern
            {
                Type = BackgroundPatternType.User,
                PicUrl = filePath
            };
            this.OnBackgroundPatternChanged(pattern);
        }

        private void SystemListBox_OnPageSelectionChanged(int index)
        {
            _systemPageIndex = index;
            // The page index and the page size together choose which slice of system boards
            // becomes the list's items.
            this.SystemFlipListBox.ItemsSource = BoardConst.GetSystemBoard(index, SiteConst.OnePageSystemBoardCount);
        }

        private void SolidListBox_OnPageSelectionChanged(int index)
        {
            _solidPageIndex = index;
            this.SolidFlipListBox.ItemsSource = BoardConst.GetSolidColorBoard(index, SiteConst.OnePageSolidColorBoardCount);
        }

        public event BackgroundPatternChangedEventHandle BackgroundPatternChanged;

        protected virtual void OnBackgroundPatternChanged(BackgroundPattern pattern)
        {
            BackgroundPatternChangedEventHandle handle = BackgroundPatternChanged;
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            if (handle != null) handle(pattern);
        }
    }
}
