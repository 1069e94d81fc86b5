/*
 * Supplies background-board view models to the UI one page at a time. Two static lists of
 * BackgroundBoard items are built lazily and cached in static fields for the life of the process.
 * One list comes from the native pattern manager and the other from the SolidBackgroundBoards
 * table. Every count and page method calls the matching Create method first, so callers may use
 * them in either order. The page methods return a fresh collection holding the cached item
 * instances, and each item's thumbnail image is loaded the first time it appears on a page and
 * kept on the item for later calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using VeldaRel.Business.ViewModel;

namespace VeldaRel.Common
{
    /// <summary>
    /// Holds the built-in board tables and the paging helpers; every member is static, so callers
    /// never need an instance.
    /// </summary>
    public class BoardConst
    {
        /// <summary>
        /// 背景板系统模式。
        /// </summary>
        public static readonly SystemBackgroundBoard[] SystemBackgroundBoards =
        {
            new SystemBackgroundBoard{ Pattern = 3, Thumbnail = "recorder_background_thumbnail_board_1.jpg"},
            new SystemBackgroundBoard{ Pattern = 1, Thumbnail = "recorder_background_thumbnail_board_2.jpg"},
            new SystemBackgroundBoard{ Pattern = 2, Thumbnail = "recorder_background_thumbnail_board_3.jpg"},
            new SystemBackgroundBoard{ Pattern = 4, Thumbnail = "recorder_background_thumbnail_board_4.jpg"},
            new SystemBackgroundBoard{ Pattern = 5, Thumbnail = "recorder_background_thumbnail_board_5.jpg"},
            new SystemBackgroundBoard{ Pattern = 21, Thumbnail = "recorder_background_thumbnail_cell_1.jpg"},
            new SystemBackgroundBoard{ Pattern = 22, Thumbnail = "recorder_background_thumbnail_cell_2.jpg"},
            new SystemBackgroundBoard{ Pattern = 23, Thumbnail = "recorder_background_thumbnail_cell_3.jpg"},
            new SystemBackgroundBoard{ Pattern = 24, Thumbnail = "recorder_background_thumbnail_cell_4.jpg"},
            new SystemBackgroundBoard{ Pattern = 25, Thumbnail = "recorder_background_thumbnail_cell_5.jpg"},
            new SystemBackgroundBoard{ Pattern = 26, Thumbnail = "recorder_background_thumbnail_cell_6.jpg"},
            new SystemBackgroundBoard{ Pattern = 27, Thumbnail = "recorder_background_thumbnail_cell_7.jpg"},
            new SystemBackgroundBoard{ Pattern = 28, Thumbnail = "recorder_background_thumbnail_cell_8.jpg"},
            new SystemBackgroundBoard{ Pattern = 41, Thumbnail = "recorder_background_thumbnail_wadding_1.jpg"},
            new SystemBackgroundBoard{ Pattern = 42, Thumbnail = "recorder_background_thumbnail_wadding_2.jpg"},
            new SystemBackgroundBoard{ Pattern = 43, Thumbnail = "recorder_background_thumbnail_wadding_3.jpg"},
            new SystemBackgroundBoard{ Pattern = 44, Thumbnail = "recorder_background_thumbnail_wadding_4.jpg"},
            new SystemBackgroundBoard{ Pattern = 45, Thumbnail = "recorder_background_thumbnail_wadding_5.jpg"},
            new SystemBackgroundBoard{ Pattern = 61, Thumbnail = "recorder_background_thumbnail_cardboard_1.jpg"},
            new SystemBackgroundBoard{ Pattern = 62, Thumbnail = "recorder_background_thumbnail_cardboard_2.jpg"},
            new SystemBackgroundBoard{ Pattern = 63, Thumbnail = "recorder_background_thumbnail_cardboard_3.jpg"},
            new SystemBackgroundBoard{ Pattern = 64, Thumbnail = "recorder_background_thumbnail_cardboard_4.jpg"},
            new SystemBackgroundBoard{ Pattern = 81, Thumbnail = "recorder_background_thumbnail_fabric_1.jpg"},
            new SystemBackgroundBoard{ Pattern = 82, Thumbnail = "recorder_background_thumbnail_fabric_2.jpg"},
            new SystemBackgroundBoard{ Pattern = 83, Thumbnail = "recorder_background_thumbnail_fabric_3.jpg"},
            new SystemBackgroundBoard{ Pattern = 84, Thumbnail = "recorder_background_thumbnail_fabric_4.jpg"},
            new SystemBackgroundBoard{ Pattern = 101, Thumbnail = "recorder_background_thumbnail_wood_1.jpg"},
            new SystemBackgroundBoard{ Pattern = 102, Thumbnail = "recorder_background_thumbnail_wood_2.jpg"},
            new SystemBackgroundBoard{ Pattern = 103, Thumbnail = "recorder_background_thumbnail_wood_3.jpg"},
            new SystemBackgroundBoard{ Pattern = 104, Thumbnail = "recorder_background_thumbnail_wood_4.jpg"},
            new SystemBackgroundBoard{ Pattern = 121, Thumbnail = "recorder_background_thumbnail_color_1.jpg"},
            new SystemBackgroundBoard{ Pattern = 122, Thumbnail = "recorder_background_thumbnail_color_2.jpg"},
            new SystemBackgroundBoard{ Pattern = 123, Thumbnail = "recorder_background_thumbnail_color_3.jpg"},
            new SystemBackgroundBoard{ Pattern = 124, Thumbnail = "recorder_background_thumbnail_color_4.jpg"},
            new SystemBackgroundBoard{ Pattern = 125, Thumbnail = "recorder_background_thumbnail_color_5.jpg"},
            new SystemBackgroundBoard{ Pattern = 126, Thumbnail = "recorder_background_thumbnail_color_6.jpg"},
            new SystemBackgroundBoard{ Pattern = 127, Thumbnail = "recorder_background_thumbnail_color_7.jpg"},
            new SystemBackgroundBoard{ Pattern = 128, Thumbnail = "recorder_background_thumbnail_color_8.jpg"},
            new SystemBackgroundBoard{ Pattern = 129, Thumbnail = "recorder_background_thumbnail_color_9.jpg"},
            new SystemBackgroundBoard{ Pattern = 130, Thumbnail = "recorder_background_thumbnail_color_10.jpg"},
            new SystemBackgroundBoard{ Pattern = 131, Thumbnail = "recorder_background_thumbnail_color_11.jpg"},
        };

        /// <summary>
        /// 纯色背景板系统模式。
        /// </summary>
        public static readonly SolidBackgroundBoard[] SolidBackgroundBoards =
        {
            new SolidBackgroundBoard{ Color = new Bridger.DradarelRGB24{ r= 255, g = 255, b =255}, Thumbnail = "recorder_background_thumbnail_truecolor_1.jpg" },
            new SolidBackgroundBoard{ Color = new Bridger.DradarelRGB24{ r= 154, g = 156, b =154}, Thumbnail = "recorder_background_thumbnail_truecolor_2.jpg" },
            new SolidBackgroundBoard{ Color = new Bridger.DradarelRGB24{ r= 1, g = 1, b =1}, Thumbnail = "recorder_background_thumbnail_truecolor_3.jpg" },
            new SolidBackgroundBoard{ Color = new Bridger.DradarelRGB24{ r= 12, g = 160, b =33}, Thumbnail = "recorder_background_thumbnail_truecolor_5.jpg" },
            new SolidBackgroundBoard{ Color = new Bridger.DradarelRGB24{ r= 43, g = 90, b =43}, Thumbnail = "recorder_background_thumbnail_truecolor_6.jpg" },
            new SolidBackgroundBoard{ Color = new Bridger.DradarelRGB24{ r= 32, g = 187, b =182}, Thumbnail = "recorder_background_thumbnail_truecolor_7.jpg" },
            new SolidBackgroundBoard{ Color = new Bridger.DradarelRGB24{ r= 235, g = 191, b =13}, Thumbnail = "recorder_background_thumbnail_truecolor_10.jpg" },
            new SolidBackgroundBoard{ Color = new Bridger.DradarelRGB24{ r= 253, g = 192, b =15}, Thumbnail = "recorder_background_thumbnail_truecolor_11.jpg" },
            new SolidBackgroundBoard{ Color = new Bridger.DradarelRGB24{ r= 239, g = 159, b =64}, Thumbnail = "recorder_background_thumbnail_truecolor_12.jpg" },
            new SolidBackgroundBoard{ Color = new Bridger.DradarelRGB24{ r= 211, g = 71, b =22}, Thumbnail = "recorder_background_thumbnail_truecolor_13.jpg" },
            new SolidBackgroundBoard{ Color = new Bridger.DradarelRGB24{ r= 206, g = 91, b =6}, Thumbnail = "recorder_background_thumbnail_truecolor_14.jpg" },
            new SolidBackgroundBoard{ Color = new Bridger.DradarelRGB24{ r= 122, g = 9, b =14}, Thumbnail = "recorder_background_thumbnail_truecolor_16.jpg" },
        };

        /// <summary>
        /// Cache of boards from the native pattern manager; null until CreateSystemBoard first
        /// runs, then built once and not rebuilt, so patterns the manager gains later do not appear
        /// here.
        /// </summary>
        private static ObservableCollection<BackgroundBoard> _systemBoardItems;
        /// <summary>
        /// Cache of solid-colour boards, built from SolidBackgroundBoards in table order, so its
        /// indices match that array's indices.
        /// </summary>
        private static ObservableCollection<BackgroundBoard> _solidColorBoardItems;

        /// <summary>
        /// Number of boards from the pattern manager; building the cache here means this count and
        /// the later pages come from the same list.
        /// </summary>
        public static int GetSystemBoardCount()
        {
            CreateSystemBoard();
            return _systemBoardItems.Count;
        }

        private static void CreateSystemBoard()
        {
            if (null == _systemBoardItems)
            {
                _systemBoardItems = new ObservableCollection<BackgroundBoard>();
                // The manager's count is read once, and the loop then asks for each pattern by
                // index from 0 to count minus 1.
                var nPatternCount = App.PatternManager().PatternCount();
                for (int i = 0; i < nPatternCount; ++i)
                {
                    var pattern = App.PatternManager().Pattern(i);

                    // Each pattern's thumbnail arrives as a native pointer to an ANSI string,
                    // which becomes a file name appended to SiteConst.PatternThumbnailPath to form
                    // the image URL; the image itself is loaded later, only when the item is first
                    // paged in.
                    BackgroundBoard vmBackground = new BackgroundBoard()
                    {
                        Pattern = pattern.pattern,
                        ImageTask = { IsLocalPicture = true, ImgUrl = SiteConst.PatternThumbnailPath +  System.Runtime.InteropServices.Marshal.PtrToStringAnsi(pattern.thumbnail)},
                    };
                    _systemBoardItems.Add(vmBackground);
                }
            }
        }

        /// <summary>
        /// Returns one page of pattern boards, where page n covers indices n*pageSize through
        /// (n+1)*pageSize-1, clamped to the last item. With 25 boards and pageSize 10, page 0 gives
        /// 0–9, page 2 gives 20–24 (end 29 clamped to 24), and page 3 is empty because begin 30 is
        /// past the end.
        /// </summary>
        public static ObservableCollection<BackgroundBoard> GetSystemBoard(int pageIndex, int pageSize)
        {
            CreateSystemBoard();

            // A new collection on every call, so callers may add or remove entries without
            // touching the cache, though the entries themselves are the shared cached instances.
            ObservableCollection<BackgroundBoard> theBox = new ObservableCollection<BackgroundBoard>();
            // A negative page or a non-positive size returns the empty collection instead of
            // throwing.
            if (pageIndex < 0 || pageSize <= 0)
            {
                return theBox;
            }

            int begin = pageIndex * pageSize;
            int count = _systemBoardItems.Count;
            // A begin index past the last item means the page lies beyond the data; this also
            // covers an empty cache, where count is 0.
            if (begin >= count)
            {
                return theBox;
            }

            int end = (pageIndex + 1) * pageSize - 1;
            // Clamps the end so the final partial page stops at the last item.
            end = end > count - 1 ? count - 1 : end;
            for (int i = begin; i <= end; i++)
            {
                var vmBackground = _systemBoardItems[i];
                // The thumbnail is loaded only on first display and stored on the item, so
                // returning to a page reuses the image already loaded.
                if (null == vmBackground.ImageTask.Image)
                    vmBackground.ImageTask.Image = BitmapLoader.CreateNoPosition(vmBackground.ImageTask.ImgUrl, System.UriKind.Absolute);
                theBox.Add(vmBackground);
            }

            return theBox;
        }

        /// <summary>
        /// Number of solid-colour boards; once the cache is built this equals the length of
        /// SolidBackgroundBoards, which has 12 entries here.
        /// </summary>
        public static int GetSolidColorBoardCount()
        {
            CreateSolidColorBoard();
            return _solidColorBoardItems.Count;
        }

        private static void CreateSolidColorBoard()
        {
            if (null == _solidColorBoardItems)
            {
                _solidColorBoardItems = new ObservableCollection<BackgroundBoard>();
                // Each table entry becomes one view model carrying its Color and an image URL made
                // from SiteConst.PatternThumbnailPath plus the entry's thumbnail file name.
                foreach (var pattern in BoardConst.SolidBackgroundBoards)
                {
                    BackgroundBoard vmBackground = new BackgroundBoard()
                    {
                        Color = pattern.Color,
                        ImageTask = { IsLocalPicture = true, ImgUrl = SiteConst.PatternThumbnailPath + pattern.Thumbnail },
                    };
                    _solidColorBoardItems.Add(vmBackground);
                }
            }
        }

        /// <summary>
        /// Uses the same paging rules as GetSystemBoard on the solid-colour cache. With the 12
        /// entries and pageSize 5, page 2 holds indices 10 and 11 and page 3 is empty.
        /// </summary>
        public static ObservableCollection<BackgroundBoard> GetSolidColorBoard(int pageIndex, int pageSize)
        {
            CreateSolidColorBoard();

            ObservableCollection<BackgroundBoard> theBox = new ObservableCollection<BackgroundBoard>();
            if (pageIndex < 0 || pageSize <= 0)
            {
                return theBox;
            }

            int begin = pageIndex * pageSize;
            // The LINQ Count() here gives the same value as the collection's Count property.
            int count = _solidColorBoardItems.Count();
            if (begin >= count)
            {
                return theBox;
            }

            int end = (pageIndex + 1) * pageSize - 1;
            end = end > count - 1 ? count - 1 : end;
            for (int i = begin; i <= end; i++)
            {
                var vmBackground = _solidColorBoardItems[i];
                // As with pattern boards, the image is loaded on first display and then reused
                // from the item.
                if (null == vmBackground.ImageTask.Image)
                    vmBackground.ImageTask.Image = BitmapLoader.CreateNoPosition(vmBackground.ImageTask.ImgUrl, System.UriKind.Absolute);
                theBox.Add(vmBackground);
            }

            return theBox;
        }
    }
}
