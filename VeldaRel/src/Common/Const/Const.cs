/*
 * Holds the client's fixed settings for whiteboard backgrounds and application-wide limits, sizes,
 * timeouts, file paths, preloaded images and user-facing text. BoardConst keeps tables of preset
 * and solid-colour backgrounds and turns them into cached, paged BackgroundBoard lists. The system
 * list is filled from the native pattern manager, and the solid-colour list from
 * SolidBackgroundBoards, each on the first call to its count or page method; later calls reuse the
 * same collections. SiteConst's image fields are built from path fields declared above them, since
 * C# runs static field initializers in textual order, so every BitmapImageLoader.CreateNoPosition
 * call happens when the type initializes. Most SiteConst members are getter-only properties
 * returning literals, and its array and size properties build a new object on every read.
 */
namespace VeldaRel.Common.Const

{
    using VeldaRel.Bridger.Whiteboard;
    using VeldaRel.Business.ViewModel.Whiteboard;
    using VeldaRel.Common.BitmapConvert;
    using VeldaRel.Log;
    using System;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// 白板相关常量
    /// </summary>
    public class BoardConst
    {

        /// <summary>
        /// 预设底图数组全局变量
        /// </summary>
        public static readonly SystemBackgroundBoard[] SystemBackgroundBoards =
            {
                new SystemBackgroundBoard
                    {
                        // Each entry pairs a Pattern id with a thumbnail file name. The ids come
                        // in bands (1 to 5, 21 to 28, 41 to 45, 61 to 64, 81 to 84, 101 to 104,
                        // 121 to 131) that follow the thumbnail groups. The array keeps list order
                        // rather than sorted order, so the first five entries run 3, 1, 2, 4, 5,
                        // and finding an entry by Pattern means searching, not indexing. The field
                        // is readonly, but only the array reference is fixed: its 41 elements and
                        // their fields can still be changed.
                        Pattern = 3,
                        Thumbnail = "recorder_background_thumbnail_board_1.jpg"
                    },
                new SystemBackgroundBoard
                    {
                        Pattern = 1,
                        Thumbnail = "recorder_background_thumbnail_board_2.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 2,
                        Thumbnail = "recorder_background_thumbnail_board_3.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 4,
                        Thumbnail = "recorder_background_thumbnail_board_4.jpg"
                    },
                new SystemBackgroundBoard
                    {
                        Pattern = 5,
                        Thumbnail = "recorder_background_thumbnail_board_5.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 21,
                        Thumbnail = "recorder_background_thumbnail_cell_1.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 22,
                        Thumbnail = "recorder_background_thumbnail_cell_2.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 23,
                        Thumbnail = "recorder_background_thumbnail_cell_3.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 24,
                        Thumbnail = "recorder_background_thumbnail_cell_4.jpg"
                    },
                new SystemBackgroundBoard
                    {
                        Pattern = 25,
                        Thumbnail = "recorder_background_thumbnail_cell_5.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 26,
                        Thumbnail = "recorder_background_thumbnail_cell_6.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 27,
                        Thumbnail = "recorder_background_thumbnail_cell_7.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 28,
                        Thumbnail = "recorder_background_thumbnail_cell_8.jpg"
                    },

                new SystemBackgroundBoard
                    {
                        Pattern = 41,
                        Thumbnail = "recorder_background_thumbnail_wadding_1.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 42,
                        Thumbnail = "recorder_background_thumbnail_wadding_2.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 43,
                        Thumbnail = "recorder_background_thumbnail_wadding_3.jpg"
                    },

                new SystemBackgroundBoard
                    {
                        Pattern = 44,
                        Thumbnail = "recorder_background_thumbnail_wadding_4.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 45,
                        Thumbnail = "recorder_background_thumbnail_wadding_5.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 61,
                        Thumbnail = "recorder_background_thumbnail_cardboard_1.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 62,
                        Thumbnail = "recorder_background_thumbnail_cardboard_2.jpg"
                    },

                new SystemBackgroundBoard
                    {
                        Pattern = 63,
                        Thumbnail = "recorder_background_thumbnail_cardboard_3.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 64,
                        Thumbnail = "recorder_background_thumbnail_cardboard_4.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 81,
                        Thumbnail = "recorder_background_thumbnail_fabric_1.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 82,
                        Thumbnail = "recorder_background_thumbnail_fabric_2.jpg"
                    },
                new SystemBackgroundBoard
                    {
                        Pattern = 83,
                        Thumbnail = "recorder_background_thumbnail_fabric_3.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 84,
                        Thumbnail = "recorder_background_thumbnail_fabric_4.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 101,
                        Thumbnail = "recorder_background_thumbnail_wood_1.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 102,
                        Thumbnail = "recorder_background_thumbnail_wood_2.jpg"
                    },
                new SystemBackgroundBoard
                    {
                        Pattern = 103,
                        Thumbnail = "recorder_background_thumbnail_wood_3.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 104,
                        Thumbnail = "recorder_background_thumbnail_wood_4.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 121,
                        Thumbnail = "recorder_background_thumbnail_color_1.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 122,
                        Thumbnail = "recorder_background_thumbnail_color_2.jpg"
                    },
                new SystemBackgroundBoard
                    {
                        Pattern = 123,
                        Thumbnail = "recorder_background_thumbnail_color_3.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 124,
                        Thumbnail = "recorder_background_thumbnail_color_4.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 125,
                        Thumbnail = "recorder_background_thumbnail_color_5.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 126,
                        Thumbnail = "recorder_background_thumbnail_color_6.jpg"
                    },
                new SystemBackgroundBoard
                    {
                        Pattern = 127,
                        Thumbnail = "recorder_background_thumbnail_color_7.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 128,
                        Thumbnail = "recorder_background_thumbnail_color_8.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 129,
                        Thumbnail = "recorder_background_thumbnail_color_9.jpg"},
                new SystemBackgroundBoard
                    {
                        Pattern = 130,
                        Thumbnail = "recorder_background_thumbnail_color_10.jpg"
                    },
                new SystemBackgroundBoard
                    {
                        Pattern = 131,
                        Thumbnail = "recorder_background_thumbnail_color_11.jpg"}
            };

        /// <summary>
        /// 预设纯色底图数组全局变量
        /// </summary>
        public static readonly SolidBackgroundBoard[] SolidBackgroundBoards =
            {
                new SolidBackgroundBoard
                    {
                        // Each solid-colour entry pairs a thumbnail file name with a DradarelRgb24
                        // colour, written as r, g, b values from 0 to 255. The table has 12
                        // entries. The number inside each file name is not used as an index
                        // anywhere here. CreateSolidColorBoard copies Color and prefixes Thumbnail
                        // with SitePathConst.PatternThumbnailPath, keeping this array's order.
                        Thumbnail = "recorder_background_thumbnail_truecolor_1.jpg",
                        Color = new DradarelRgb24
                                    {
                                        r = 255,
                                        g = 255,
                                        b = 255
                                    }
                    },
                new SolidBackgroundBoard
                    {
                        Thumbnail = "recorder_background_thumbnail_truecolor_2.jpg",
                        Color = new DradarelRgb24
                                    {
                                        r = 154,
                                        g = 156,
                                        b = 154
                                    }
                    },
                new SolidBackgroundBoard
                    {
                        Thumbnail = "recorder_background_thumbnail_truecolor_3.jpg",
                        Color = new DradarelRgb24
                                    {
                                        r = 1,
                                        g = 1,
                                        b = 1
                                    }
                    },
                new SolidBackgroundBoard
                    {
                        Thumbnail = "recorder_background_thumbnail_truecolor_5.jpg",
                        Color = new DradarelRgb24
                                    {
                                        r = 12,
                                        g = 160,
                                        b = 33
                                    }
                    },
                new SolidBackgroundBoard
                    {
                        Thumbnail = "recorder_background_thumbnail_truecolor_6.jpg",
                        Color = new DradarelRgb24
                                    {
                                        r = 43,
                                        g = 90,
                                        b = 43
                                    }
                    },
                new SolidBackgroundBoard
                    {
                        Thumbnail = "recorder_background_thumbnail_truecolor_7.jpg",
                        Color = new DradarelRgb24
                                    {
                                        r = 32,
                                        g = 187,
                                        b = 182
                                    }
                    },
                new SolidBackgroundBoard
                    {
                        Thumbnail = "recorder_background_thumbnail_truecolor_10.jpg",
                        Color = new DradarelRgb24
                                    {
                                        r = 235,
                                        g = 191,
                                        b = 13
                                    }
                    },
                new SolidBackgroundBoard
                    {
                        Thumbnail = "recorder_background_thumbnail_truecolor_11.jpg",
                        Color = new DradarelRgb24
                                    {
                                        r = 253,
                                        g = 192,
                                        b = 15
                                    }
                    },
                new SolidBackgroundBoard
                    {
                        Thumbnail = "recorder_background_thumbnail_truecolor_12.jpg",
                        Color = new DradarelRgb24
                                    {
                                        r = 239,
                                        g = 159,
                                        b = 64
                                    }
                    },
                new SolidBackgroundBoard
                    {
                        Thumbnail = "recorder_background_thumbnail_truecolor_13.jpg",
                        Color = new DradarelRgb24
                                    {
                                        r = 211,
                                        g = 71,
                                        b = 22
                                    }
                    },
                new SolidBackgroundBoard
                    {
                        Thumbnail = "recorder_background_thumbnail_truecolor_14.jpg",
                        Color = new DradarelRgb24
                                    {
                                        r = 206,
                                        g = 91,
                                        b = 6
                                    }
                    },
                new SolidBackgroundBoard
                    {
                        Thumbnail = "recorder_background_thumbnail_truecolor_16.jpg",
                        Color = new DradarelRgb24
                                    {
                                        r = 122,
                                        g = 9,
                                        b = 14
                                    }
                    }
            };

        /// <summary>
        /// 预设底图集合
        /// </summary>
        private static ObservableCollection<BackgroundBoard> _systemBoardItems;

        /// <summary>
        /// 纯色底图集合
        /// </summary>
        private static ObservableCollection<BackgroundBoard> _solidColorBoardItems;

        /// <summary>
        /// 取得系统底图总个数
        /// </summary>
        /// <returns>
        /// The get system board count.
        /// </returns>
        public static int GetSystemBoardCount()
        {
            // Builds the cache if needed, then counts it. The result is the number of patterns the
            // native manager reported on the first build, not a live count.
            CreateSystemBoard();
            return _systemBoardItems.Count;
        }

        /// <summary>
        /// 生成系统底图
        /// </summary>
        private static void CreateSystemBoard()
        {
            // The list is built only once, and every later call reuses it. Patterns added to or
            // removed from the native manager afterwards never appear. The BackgroundBoard
            // instances, together with any images loaded into them, are shared by every page
            // handed out.
            if (_systemBoardItems != null)
            {
                return;
            }

            // The field is assigned before the loop fills it. If the loop throws, later calls find
            // a non-null, partly filled collection and do not rebuild it.
            _systemBoardItems = new ObservableCollection<BackgroundBoard>();
            // The loop asks the singleton manager for indices 0 to count-1. A count of zero leaves
            // the collection empty, and then every page request returns an empty collection.
            var icount = DradarelWhiteboardBackgroundPatternManager.Instance().PatternCount();
            for (var i = 0; i < icount; i++)
            {
                // Each native item supplies a numeric pattern and a thumbnail pointer.
                // Marshal.PtrToStringAnsi copies the null-terminated ANSI string at that pointer
                // into a managed string. For a zero pointer it returns null, and the concatenation
                // then yields only the thumbnail directory path.
                var item = DradarelWhiteboardBackgroundPatternManager.Instance().Pattern(i);
                // The nested ImageTask = { ... } initializer sets properties on the ImageTask
                // object the new BackgroundBoard already holds; it does not assign a new one. It
                // therefore needs that object to exist after construction, or it throws
                // NullReferenceException. Only the path and flag are set here; the bitmap is
                // loaded later, in GetSystemBoard.
                var board = new BackgroundBoard
                                {
                                    Pattern = item.pattern,
                                    ImageTask = { IsLocalPicture = true, ImgUrl = SitePathConst.PatternThumbnailPath + Marshal.PtrToStringAnsi(item.thumbnail) }
                                };
                // Items are added in the manager's index order, and page boundaries in
                // GetSystemBoard are counted over that same order.
                _systemBoardItems.Add(board);
            }
        }

        /// <summary>
        /// 产生系统底图
        /// </summary>
        /// <param name="pageIndex">
        /// The page index.
        /// </param>
        /// <param name="pageSize">
        /// The page size.
        /// </param>
        /// <returns>
        /// The get system board.
        /// </returns>
        public static ObservableCollection<BackgroundBoard> GetSystemBoard(int pageIndex, int pageSize)
        {
            // Runs the one-time build, so this method works whether or not GetSystemBoardCount was
            // called first; both share one cache.
            CreateSystemBoard();
            // Each call returns a fresh collection, but it holds the cached BackgroundBoard
            // instances themselves, not copies.
            var board = new ObservableCollection<BackgroundBoard>();
            // A negative page index, or a page size of zero or less, gives an empty page instead
            // of an exception.
            if (pageIndex < 0 || pageSize <= 0)
            {
                return board;
            }

            // Pages are zero-based. Page 0 starts at item 0, and page 2 with size 8 starts at item
            // 16.
            var beginpos = pageIndex * pageSize;
            var count = _systemBoardItems.Count;
            // A page that starts at or past the end is empty. With 20 items and size 8, page 3
            // starts at 24 and returns nothing.
            if (beginpos >= count)
            {
                return board;
            }

            // This is the page's last index before clamping; for page 2 with size 8 it is 23.
            var endpos = (pageIndex + 1) * pageSize - 1;
            // Clamping to the last item lets a partial final page come back. With 20 items, page 2
            // at size 8 covers indices 16 to 19, so it holds four items.
            endpos = endpos > count - 1 ? count - 1 : endpos;
            for (var i = beginpos; i <= endpos; i++)
            {
                var item = _systemBoardItems[i];
                // Thumbnails are decoded only for items on a requested page. Once set, the Image
                // stays on the cached item, so going back to an earlier page does not load it
                // again.
                if (item.ImageTask.Image == null)
                {
                    // The path passed here is the thumbnail directory plus the file name built in
                    // CreateSystemBoard.
                    item.ImageTask.Image = BitmapImageLoader.CreateNoPosition(item.ImageTask.ImgUrl);
                }

                // The cached instance itself is added, so any change a caller makes to it shows up
                // on later pages too.
                board.Add(item);
            }

            return board;
        }

        /// <summary>
        /// 取得纯色底图总个数
        /// </summary>
        /// <returns>
        /// The get solid color board count.
        /// </returns>
        public static int GetSolidColorBoardCount()
        {
            // Builds the solid-colour cache if needed. Its count equals the length of
            // SolidBackgroundBoards, 12 with the current table.
            CreateSolidColorBoard();
            return _solidColorBoardItems.Count;
        }

        /// <summary>
        /// 生成纯色底图
        /// </summary>
        private static void CreateSolidColorBoard()
        {
            // The list is built once from the static table. As with the system list, later calls
            // reuse the same instances and the images already loaded into them.
            if (_solidColorBoardItems != null)
            {
                return;
            }

            // The field is assigned before being filled, so an exception part way through leaves a
            // partial, non-null cache that is never rebuilt.
            _solidColorBoardItems = new ObservableCollection<BackgroundBoard>();
            // Select turns each table entry into a new BackgroundBoard, copying Color and building
            // the thumbnail path; Pattern is not assigned on these items. The projection runs
            // lazily as foreach enumerates it, so entries are created and added one at a time in
            // table order.
            foreach (
                var board in SolidBackgroundBoards.Select(item => new BackgroundBoard
                                                                      {
                                                                          Color = item.Color,
                                                                          ImageTask = { IsLocalPicture = true, ImgUrl = SitePathConst.PatternThumbnailPath + item.Thumbnail }
                                                                      }))
            {
                _solidColorBoardItems.Add(board);
            }
        }

        /// <summary>
        /// 当前页所有纯色底图
        /// </summary>
        /// <param name="pageIndex">
        /// 页序号
        /// </param>
        /// <param name="pageSize">
        /// 每页行数
        /// </param>
        /// <returns>
        /// 当前页所有纯色底图
        /// </returns>
        public static ObservableCollection<BackgroundBoard> GetSolidColorBoard(int pageIndex, int pageSize)
        {
            // Uses the same paging rules as GetSystemBoard, applied to the solid-colour cache.
            CreateSolidColorBoard();
            var board = new ObservableCollection<BackgroundBoard>();
            // Invalid arguments give an empty page, not an exception.
            if (pageIndex < 0 || pageSize <= 0)
            {
                return board;
            }

            // With a page size of 4, pages 0, 1 and 2 start at items 0, 4 and 8 of the 12 entries.
            var beginpos = pageIndex * pageSize;
            // Count() here is the LINQ extension. Because ObservableCollection implements
            // ICollection<T>, it returns the Count property without enumerating.
            var count = _solidColorBoardItems.Count();
            // Page 3 at size 4 starts at 12, which equals the count, so it returns an empty
            // collection.
            if (beginpos >= count)
            {
                return board;
            }

            // For page 2 at size 4 this is 11, already the last index, so the clamp below changes
            // nothing.
            var endpos = (pageIndex + 1) * pageSize - 1;
            // A page size of 5 on page 2 gives 14, clamped to 11, so that page holds only items 10
            // and 11.
            endpos = endpos > count - 1 ? count - 1 : endpos;
            for (var i = beginpos; i <= endpos; i++)
            {
                var item = _solidColorBoardItems[i];
                // The thumbnail is loaded the first time its page is requested; the cached item
                // keeps it for every later call.
                if (item.ImageTask.Image == null)
                {
                    item.ImageTask.Image = BitmapImageLoader.CreateNoPosition(item.ImageTask.ImgUrl);
                }

                // The shared cached instance is added, not a copy.
                board.Add(item);
            }

            return board;
        }
    }

    /// <summary>
    /// 站点常量
    /// </summary>
    public class SiteConst
    {
        /// <summary>
        /// 默认视频大小
        /// </summary>
        public static Size DefaultVideoSize = new Size(960, 720);

        /// <summary>
        /// 最大照片大小
        /// </summary>
        public static int MaxPicFileLength = 61440;

        /// <summary>
        /// 专题课班级默认图片路径
        /// </summary>
        public static readonly string ClassDefaultPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\class_default.png";

        /// <summary>
        /// 专题课程默认图片路径        
        /// </summary>
        public static readonly string CourseDefaultPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\course_default.png";

        /// <summary>
        /// 加载图片错误图片
        /// </summary>
        public static readonly string LoadErrorDefaultPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\cloaderror_default.png";

        /// <summary>
        /// Logo默认图片
        /// </summary>
        public static readonly string LogoDefaultPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\studcnt_class_logo.png";

        /// <summary>
        /// 作业单默认图片
        /// </summary>
        public static readonly string HomeworkDefaultPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\studcnt_class_zuoyedanthumbnail.png";

        /// <summary>
        /// 专题课班级默认图片
        /// </summary>
        public static readonly BitmapImage ClassDefaultPicture = BitmapImageLoader.CreateNoPosition(ClassDefaultPictureUrl);

        /// <summary>
        /// 专题课程默认图片
        /// </summary>
        public static readonly BitmapImage CourseDefaultPicture = BitmapImageLoader.CreateNoPosition(CourseDefaultPictureUrl);

        /// <summary>
        /// 加载图片错误图片
        /// </summary>
        public static readonly BitmapImage QuestionDefaultPicture = BitmapImageLoader.CreateNoPosition(LoadErrorDefaultPictureUrl);

        /// <summary>
        /// 默认Logo图片
        /// </summary>
        public static readonly BitmapImage LogoDefaultPicture = BitmapImageLoader.CreateNoPosition(LogoDefaultPictureUrl);

        /// <summary>
        /// 作业单默认图片
        /// </summary>
        public static readonly BitmapImage HomeWorkDefaultPicture = BitmapImageLoader.CreateNoPosition(HomeworkDefaultPictureUrl);

        /// <summary>
        /// 课中学生端默认图片下的客观题路径
        /// </summary>
        public static readonly string ObjectiveQuestionPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\studcnt_class_keguanti.png";

        /// <summary>
        /// 课中学生端默认图片下的主观题路径
        /// </summary>
        public static readonly string SubjectiveQuestionPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\studcnt_class_zuguanti.png";

        /// <summary>
        /// 课中学生端默认图片下的调查题路径
        /// </summary>
        public static readonly string SurveyQuestionPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\studcnt_class_diaochati.png";

        /// <summary>
        /// 课中学生端默认图片下的投票题路径
        /// </summary>
        public static readonly string VoteQuestionPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\studcnt_class_weidati.png";

        /// <summary>
        /// 课中学生端默认图片下的听力题路径
        /// </summary>
        public static readonly string ListenQuestionPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\studcnt_class_tingliti.png";

        /// <summary>
        /// 课中学生端默认图片下的综合题路径
        /// </summary>
        public static readonly string ComprehensiveQuestionPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\studcnt_class_zongheti.png";

        /// <summary>
        /// 课中学生端默认图片下的客观题路径
        /// </summary>
        public static readonly BitmapImage ObjectiveQuestionImage = BitmapImageLoader.CreateNoPosition(ObjectiveQuestionPictureUrl);

        /// <summary>
        /// 课中学生端默认图片下的主观题路径
        /// </summary>
        public static readonly BitmapImage SubjectiveQuestionImage = BitmapImageLoader.CreateNoPosition(SubjectiveQuestionPictureUrl);

        /// <summary>
        /// 课中学生端默认图片下的调查题路径
        /// </summary>
        public static readonly BitmapImage SurveyQuestionImage = BitmapImageLoader.CreateNoPosition(SurveyQuestionPictureUrl);

        /// <summary>
        /// 课中学生端默认图片下的投票题路径
        /// </summary>
        public static readonly BitmapImage VoteQuestionImage = BitmapImageLoader.CreateNoPosition(VoteQuestionPictureUrl);

        /// <summary>
        /// 课中学生端默认图片下的听力题路径
        /// </summary>
        public static readonly BitmapImage ListenQuestionImage = BitmapImageLoader.CreateNoPosition(ListenQuestionPictureUrl);

        /// <summary>
        /// 课中学生端默认图片下的综合题路径
        /// </summary>
        public static readonly BitmapImage ComprehensiveQuestionImage = BitmapImageLoader.CreateNoPosition(ComprehensiveQuestionPictureUrl);

        /// <summary>
        /// 批题界面错题默认图片
        /// </summary>
        public static readonly string CuotiPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\studcnt_class_cuoti.png";

        /// <summary>
        /// 批题界面未答题默认图片
        /// </summary>
        public static readonly string WeidatiPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\studcnt_class_weidati.png";

        /// <summary>
        /// 批题界面错题图片
        /// </summary>
        public static readonly BitmapImage WrongQuestionImage = BitmapImageLoader.CreateNoPosition(CuotiPictureUrl);

        /// <summary>
        /// 批题界面未答题图片        
        /// </summary>
        public static readonly BitmapImage NoAnswerQuestionImage = BitmapImageLoader.CreateNoPosition(WeidatiPictureUrl);

        /// <summary>
        /// 白板箭头图片
        /// </summary>
        public static readonly string ArrowPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\arrow.png";

        /// <summary>
        /// 白板指示笔图片
        /// </summary>
        public static readonly string LaserPointerPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\laserpointer_red.png";

        /// <summary>
        /// 插入按钮备用图片
        /// </summary>
        public static readonly string KeyPotPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\ic_question_inserted.png";

        /// <summary>
        /// 插入按钮备用图片
        /// </summary>
        public static readonly string KeyPotPictureUrl2 = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\ic_question_inserting.png";

        /// <summary>
        /// 插入按钮图片
        /// </summary>
        public static readonly BitmapImage KeyPotImage = BitmapImageLoader.CreateNoPosition(KeyPotPictureUrl);

        /// <summary>
        /// 插入按钮图片
        /// </summary>
        public static readonly BitmapImage KeyPotImage2 = BitmapImageLoader.CreateNoPosition(KeyPotPictureUrl2);

        /// <summary>
        /// 验证中图片url
        /// </summary>
        public static readonly string AuthRequestingPictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\ic_answer_time.png";

        /// <summary>
        /// 验证失败图片url
        /// </summary>
        public static readonly string AuthFailurePictureUrl = AppDomain.CurrentDomain.BaseDirectory + @"images\ui\ic_subject_failure.png";

        /// <summary>
        /// 选课间隔
        /// </summary>
        public static int SelectInterval
        {
            // Getter-only properties like this one return a literal on every read, so they cannot
            // be changed at run time. Only the public static fields declared above can be
            // reassigned by other code.
            get
            {
                return 200;
            }
        }

        /// <summary>
        /// 获取创建日期键值
        /// </summary>
        public static string CreateTimeOrderBy
        {
            // CreateTimeOrderBy and ModifyTimeOrderBy are plain strings, so a misspelling in
            // either is not caught at compile time.
            get
            {
                return "CreateTime";
            }
        }

        /// <summary>
        /// 获取修改日期键值
        /// </summary>
        public static string ModifyTimeOrderBy
        {
            get
            {
                return "ModifyTime";
            }
        }

        /// <summary>
        /// 修改密码修改成功后，提醒文本
        /// </summary>
        public static string ModifyPasswordHintText
        {
            // Text returned after a password change succeeds; it asks the user to log in again.
            get
            {
                return "修改密码成功，请重新登录。";
            }
        }

        /// <summary>
        /// 所有学科
        /// </summary>
        public static string AllSubjectsName
        {
            // Any code that compares a selection against this label depends on its exact text.
            get
            {
                return "全部";
            }
        }

        /// <summary>
        /// 激光笔绘制的间隔时间
        /// </summary>
        public static int LaserInterval
        {
            // Twenty, half the PC pen interval of 40 defined below.
            get
            {
                return 20;
            }
        }

        /// <summary>
        /// 菊花转中的文本
        /// </summary>
        public static string BufferingHint
        {
            get
            {
                return "缓冲中";
            }
        }

        /// <summary>
        /// Toast显示时间间隔
        /// </summary>
        public static int ToastInterval
        {
            // ToastImportFailedInterval below is twice this value, 4000 against 2000, for the
            // import-failure case.
            get
            {
                return 2000;
            }
        }

        /// <summary>
        /// Toast显示时间 - 导入文件失败
        /// </summary>
        public static int ToastImportFailedInterval
        {
            get
            {
                return 4000;
            }
        }

        /// <summary>
        /// 题库题目个数
        /// </summary>
        public static int QuestionMaxCount
        {
            // Three hundred, six times KeyPotQuestionMaxCount (50) below.
            get
            {
                return 300;
            }
        }

        /// <summary>
        /// 快捷题目个数
        /// </summary>
        public static int KeyPotQuestionMaxCount
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// 课件只包含图片个数
        /// </summary>
        public static int ExtInfoMaxCount
        {
            // ExtInfoMaxCount, GeneralFileMaxCount and WhiteboardDirectoryMaxCount each return
            // 100. They are separate properties, so changing one limit leaves the other two
            // unchanged.
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// 课件只包含通用文件个数
        /// </summary>
        public static int GeneralFileMaxCount
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// 课件同时包含专递文件和图片个数
        /// </summary>
        public static int WhiteboardDirectoryMaxCount
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// 系统模板数量
        /// </summary>
        public static int SystemTemplateMaxCount
        {
            // Returns zero, as do UserTemplateMaxCount, GraphicsDirectoryMaxCount and
            // MaxLocalCourseCount; what a zero limit means is decided by the code that reads it.
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 用户模板数量
        /// </summary>
        public static int UserTemplateMaxCount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 批题作答包或课件作答包个数
        /// </summary>
        public static int AnswerPackageMaxCount
        {
            // One thousand; UserAnswerPackageMaxCount below is ten times that, 10000.
            get
            {
                return 1000;
            }
        }

        /// <summary>
        /// 用户批题作答包或课件作答包个数
        /// </summary>
        public static int UserAnswerPackageMaxCount
        {
            get
            {
                return 10000;
            }
        }

        /// <summary>
        /// 批题批注包个数
        /// </summary>
        public static int MarkingPackageMaxCount
        {
            get
            {
                return 150;
            }
        }

        /// <summary>
        /// 答题图片个数
        /// </summary>
        public static int GraphicsDirectoryMaxCount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Pc机Pen的间隔
        /// </summary>
        public static int PenIntervalInPC
        {
            // Pen and eraser intervals differ by device type. The pen is 40 on PC and 30 on tablet
            // PC; the eraser is 40 on PC and 80 on tablet PC. So the tablet eraser value is double
            // the PC one, while the tablet pen value is lower than the PC one.
            get
            {
                return 40;
            }
        }

        /// <summary>
        /// TabletPC机Pen的间隔
        /// </summary>
        public static int PenIntervalInTabletPC
        {
            get
            {
                return 30;
            }
        }

        /// <summary>
        /// Pc机Eraser的间隔
        /// </summary>
        public static int EraserIntervalInPC
        {
            get
            {
                return 40;
            }
        }

        /// <summary>
        /// TabletPC机Eraser的间隔
        /// </summary>
        public static int EraserIntervalInTabletPC
        {
            get
            {
                return 80;
            }
        }

        /// <summary>
        /// 默认填充嵌入内边距为20
        /// </summary>
        public static int Inset
        {
            get
            {
                return 20;
            }
        }

        /// <summary>
        /// 内容自适应标识
        /// </summary>
        public static bool IsAutoFit
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 连续1000毫秒内未移出药丸的话则自动触发药丸时间
        /// </summary>
        public static int ContinuingInterval
        {
            get
            {
                return 1000;
            }
        }

        /// <summary>
        /// 移出屏幕的间隔
        /// </summary>
        public static int OffsetScreenInterval
        {
            get
            {
                return 40;
            }
        }

        /// <summary>
        /// 一页显示的个数
        /// </summary>
        public static int OnePaseSize
        {
            // Twenty items per page. The board and template pickers have their own page sizes,
            // defined further down.
            get
            {
                return 20;
            }
        }

        /// <summary>
        /// 连续移动距离不小于5像素才触发药丸事件
        /// </summary>
        public static int ContinuingDistance
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// 容差
        /// </summary>
        public static double Tolerance
        {
            // A fixed epsilon. Two doubles that differ by 0.00005 fall inside it; a difference of
            // 0.001 does not.
            get
            {
                return 0.0001;
            }
        }

        /// <summary>
        /// 密码最小长度
        /// </summary>
        public static int MinPasswordLength
        {
            get
            {
                return 6;
            }
        }

        /// <summary>
        /// 预留磁盘空间(当磁盘空间小于5M时，提示不能录制)
        /// </summary>
        public static int ReservedDiscSpace
        {
            // 5242880 bytes is 5 × 1024 × 1024, the 5M named in the doc comment, and the same
            // value MaxGifFileLenth computes below.
            get
            {
                return 5242880;
            }
        }

        /// <summary>
        /// 照片的固定宽度
        /// </summary>
        public static int FitPhotoWidth
        {
            // 1024 by 768 is a 4:3 shape, the same ratio as DefaultVideoSize (960 by 720) and
            // MaxImageSize (640 by 480).
            get
            {
                return 1024;
            }
        }

        /// <summary>
        /// 照片的固定高度
        /// </summary>
        public static int FitPhotoHeight
        {
            get
            {
                return 768;
            }
        }

        /// <summary>
        /// 标签数量
        /// </summary>
        public static int TagMaxCount
        {
            // TagMaxCount caps the number of tags and TagTextMaxCount below caps each tag's
            // length, so four tags of 20 characters give at most 80 characters of tag text.
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// 标签文本字符长度
        /// </summary>
        public static int TagTextMaxCount
        {
            get
            {
                return 20;
            }
        }

        /// <summary>
        /// 给WktQuestionInfo补齐字符串到260
        /// </summary>
        public const int DradarelQuestionInfoGuidLength = 260;

        /// <summary>
        /// 给WktQuestionInfo补齐Title字符串到1560
        /// </summary>
        public const int DradarelQuestionInfoTitleContentLength = 1560;

        /// <summary>
        /// 给WktQuestionInfo补齐Option字符串到12480
        /// </summary>
        public const int DradarelQuestionInfoOptionContentLength = 12480;

        /// <summary>
        /// 给WktQuestionInfo补齐Answer字符串到1560
        /// </summary>
        public const int DradarelQuestionInfoAnswerContentLength = 1560;

        /// <summary>
        /// 其它地方登录的提示语
        /// </summary>
        public static string DisconnectedFlag
        {
            // Prompt text for a login from elsewhere; any code that detects this case by comparing
            // message text depends on this exact string.
            get
            {
                return "您的账号已在其它地方登入,请重新登录再操作!";
            }
        }

        /// <summary>
        /// Http公有服务器
        /// </summary>
        public static string PublicServiceUrl
        {
            // Base address for the public service. This one and the test and development addresses
            // below all end with a slash, so appending a relative path that has no leading slash
            // gives a single separator.
            get { return "https://api.lessons.example/";}
        }

        /// <summary>
        /// Http测试服务器
        /// </summary> 
        public static string TestServiceUrl
        {
            get { return "https://api.test.lessons.example/"; }
        }

        /// <summary>
        /// Http开发服务器
        /// </summary>
        public static string DevelopServiceUrl
        {
            get { return "https://api.devp.lessons.example/"; }
        }

        /// <summary>
        /// 合作咨询网址
        /// </summary>
        public static string CooperationLinkUrl
        {
            // A fixed link returned unchanged; unlike the three service addresses, nothing here
            // offers a per-environment choice for it.
            get { return "http://www.jinshuju.net/f/FORM_ID"; }
        }

        /// <summary>
        /// 支付咨询网址
        /// </summary>
        public static string PayLinkUrl
        {
            get { return "http://192.168.100.218:8889/Member/wklogin.aspx"; }
        }

        /// <summary>
        /// 与服务端通信超时时间值（秒）
        /// </summary>
        public static int SerivceTimeout
        {
            // Timeouts use mixed units. SerivceTimeout, UploadFileTimeout and UploadPictureTimeout
            // are in seconds (30, 600, 120). DownPackTimeout and DownQuestionTimeout are in
            // milliseconds (20000 and 5000, that is 20 s and 5 s). Convert before passing one of
            // these where the other unit is expected.
            get { return 30; }
        }

        /// <summary>
        /// 上传文件超时时间值（秒）
        /// </summary>
        public static int UploadFileTimeout
        {
            get { return 600; }
        }

        /// <summary>
        /// 上传图片超时时间值（秒）
        /// </summary>
        public static int UploadPictureTimeout
        {
            get { return 120; }
        }

        /// <summary>
        /// 下载包文件的超时时间单位为毫秒
        /// </summary>
        public static int DownPackTimeout
        {
            // 20000 ms is 20 s, shorter than the 30 s service timeout above.
            get { return 20000; }
        }

        /// <summary>
        /// 下载题目文件的超时时间单位为毫秒
        /// </summary>
        public static int DownQuestionTimeout
        {
            // 5000 ms, a quarter of the package download timeout.
            get { return 5000; }
        }

        /// <summary>
        /// 授课端本地课件最大个数
        /// </summary>
        public static int MaxLocalCourseCount
        {
            get { return 0; }
        }

        /// <summary>
        /// 授课端临时课件最大个数
        /// </summary>
        public static int MaxTempCourseCount
        {
            // MaxTempCourseCount and MaxCacheCount below both return 100.
            get { return 100; }
        }

        /// <summary>
        /// 授课端下载课件最大个数
        /// </summary>
        public static int MaxCacheCount
        {
            get { return 100; }
        }

        /// <summary>
        /// 课件名字最大个数
        /// </summary>
        public static int MaxCourseNameCount
        {
            // Course names allow 40 characters and question names 50. The option, content, notice,
            // stem and answer limits below are 500 each, and related-content text allows 5000.
            get { return 40; }
        }

        /// <summary>
        /// 题目名字最大字符个数
        /// </summary>
        public static int MaxQuestionNameCount
        {
            get { return 50; }
        }

        /// <summary>
        /// 选项的文本内容最大字符长度
        /// </summary>
        public static int MaxOptionTextCount
        {
            get { return 500; }
        }

        /// <summary>
        /// 题目的文本内容最大字符长度
        /// </summary>
        public static int MaxContentTextCount
        {
            get { return 500; }
        }

        /// <summary>
        /// 文本相关审核状态的内容最大字符长度：比如审核中的拒绝理由
        /// </summary>
        public static int MaxRelatedContentTextCount
        {
            get { return 5000; }
        }

        /// <summary>
        /// 题目选项的最大字符长度
        /// </summary>
        public static int MaxNoticeLength
        {
            get { return 500; }
        }

        /// <summary>
        /// 课件抽题柜的最大允许的抽题数量
        /// </summary>
        public static int MaxStemCount
        {
            get { return 500; }
        }

        /// <summary>
        /// 答案的文本内容最大长度
        /// </summary>
        public static int MaxAnswerTextCount
        {
            get { return 500; }
        }

        /// <summary>
        /// 最大Gif文件大小5M，单位字节
        /// </summary>
        public static int MaxGifFileLenth
        {
            // 5 × 1024 × 1024 = 5,242,880 bytes, evaluated as an int constant expression.
            get { return 5 * 1024 * 1024; }
        }

        /// <summary>
        /// 最大视频文件大小50M，单位字节
        /// </summary>
        public static int MaxVideoFileLenth
        {
            // 50 × 1024 × 1024 = 52,428,800 bytes, well within int range. A limit of 2048 MB or
            // more written this way would exceed int.MaxValue, and as a constant expression it
            // would fail to compile.
            get { return 50 * 1024 * 1024; }
        }

        /// <summary>
        /// 最大音频文件大小10M，单位字节
        /// </summary>
        public static int MaxAudioFileLenth
        {
            // 10 × 1024 × 1024 = 10,485,760 bytes, the same as MaxAttatchmentFileLength below.
            get { return 10 * 1024 * 1024; }
        }

        /// <summary>
        /// 最大方案文件大小2M，单位字节
        /// </summary>
        public static int MaxPlanFileLength
        {
            // 2 × 1024 × 1024 = 2,097,152 bytes.
            get { return 2 * 1024 * 1024; }
        }

        /// <summary>
        /// 最大附件文件大小10M，单位字节
        /// </summary>
        public static int MaxAttatchmentFileLength
        {
            get { return 10 * 1024 * 1024; }
        }

        /// <summary>
        /// 暂存间隔秒数
        /// </summary>
        public static int SaveInterval
        {
            get { return 10; }
        }

        /// <summary>
        /// 笔宽度
        /// </summary>
        public static float[] PenWeights
        {
            // A new array is built on every read, so a caller that changes an element only alters
            // its own copy. The three widths run from thin to thick: 1, 4 and 8.
            get { return new float[] { 1f, 4f, 8f }; }
        }

        /// <summary>
        /// 指示笔宽度
        /// </summary>
        public static float[] IndicatorWeights
        {
            // Also rebuilt on each read. It holds the same values as InkingWeights and
            // MarkingWeights (1, 5, 10), but each is a separate array, so none shares storage with
            // another.
            get { return new float[] { 1f, 5f, 10f }; }
        }

        /// <summary>
        /// 橡皮擦宽度
        /// </summary>
        public static float[] EraserWeights
        {
            // EraserWeights and ErasingWeights hold the same values, 10, 30 and 60; the int
            // literals here convert implicitly to float.
            get { return new float[] { 10, 30, 60 }; }
        }

        /// <summary>
        /// Html富文本框的超时时间 - 加载HTML页面
        /// </summary>
        public static int HtmlTimeout
        {
            get { return 60; }
        }

        /// <summary>
        /// 橡皮宽度
        /// </summary>
        public static float[] ErasingWeights
        {
            get { return new float[] { 10f, 30f, 60f }; }
        }

        /// <summary>
        /// 画笔宽度
        /// </summary>
        public static float[] InkingWeights
        {
            get { return new float[] { 1f, 5f, 10f }; }
        }

        /// <summary>
        /// 作答宽度
        /// </summary>
        public static float[] MarkingWeights
        {
            get { return new float[] { 1f, 5f, 10f }; }
        }

        /// <summary>
        /// 最小间距限制在十个像素之间为保证一定的效率   
        /// </summary>
        public static int MinDistance
        {
            get { return 10; }
        }

        /// <summary>
        /// 自适应缩放的比率
        /// </summary>
        public static float FitRatio
        {
            // As a scale ratio, 0.7 maps a 1000-pixel extent to 700.
            get { return 0.7f; }
        }

        /// <summary>
        /// 数据库版本
        /// </summary>
        public static string DatabaseVersion
        {
            get { return "1.0"; }
        }

        /// <summary>
        /// 整个界面的自身的宽度
        /// </summary>
        public static int WholeWidth
        {
            // Resolves through RecorderWidth to WhiteboardWidth + 17, currently 1123 + 17 = 1140.
            // Changing WhiteboardWidth therefore moves all three widths together.
            get { return RecorderWidth; }
        }

        /// <summary>
        /// 整个界面的自身的高度
        /// </summary>
        public static int WholeHeight
        {
            // Resolves through RecorderHeight to WhiteboardHeight + 72, currently 630 + 72 = 702.
            get { return RecorderHeight; }
        }

        /// <summary>
        /// 录制界面的自身的宽度
        /// </summary>
        public static int RecorderWidth
        {
            // Derived, not fixed: widening the whiteboard widens the recorder by the same amount.
            get { return WhiteboardWidth + 17; }
        }

        /// <summary>
        /// 录制界面的自身的高度
        /// </summary>
        public static int RecorderHeight
        {
            get { return WhiteboardHeight + 72; }
        }

        /// <summary>
        /// 完整白板的宽度
        /// </summary>
        public static int WhiteboardWidth
        {
            // RecorderWidth, WholeWidth and MaxAllowPicSize all derive from this value; together
            // with WhiteboardHeight it gives 1123 by 630.
            get { return 1123; }
        }

        /// <summary>
        /// 完整白板的高度
        /// </summary>
        public static int WhiteboardHeight
        {
            get { return 630; }
        }

        /// <summary>
        /// 批注白板的宽度
        /// </summary>
        public static int AnnotationWhiteboardWidth
        {
            // The annotation and activity-explain boards share 989 by 556 but are separate
            // properties, and neither derives from WhiteboardWidth.
            get { return 989; }
        }

        /// <summary>
        /// 批注白板的高度
        /// </summary>
        public static int AnnotationWhiteboardHeight
        {
            get { return 556; }
        }

        /// <summary>
        /// 课堂练习白板的宽度
        /// </summary>
        public static int AcivityExplainWhiteboardWidth
        {
            get { return 989; }
        }

        /// <summary>
        /// 课堂练习白板的高度
        /// </summary>
        public static int AcivityExplainWhiteboardHeight
        {
            get { return 556; }
        }

        /// <summary>
        /// 答题的宽度
        /// </summary>
        public static int AnswerWhiteboardWidth
        {
            // At 535 by 654 this is taller than it is wide, unlike the other board sizes here.
            get { return 535; }
        }

        /// <summary>
        /// 答题的高度
        /// </summary>
        public static int AnswerWhiteboardHeight
        {
            get { return 654; }
        }

        /// <summary>
        /// 获取验证码时间间隔，单位秒
        /// </summary>
        public static int PhoneCodeInterval
        {
            get { return 90; }
        }

        /// <summary>
        /// 按NoPosition方式产生Image，视觉卡顿效果情况下Flush和Loading的次数
        /// </summary>
        public static int FlushWhitboardByVisualCount
        {
            get { return 50; }
        }

        /// <summary>
        /// 白板形状边框的粗细
        /// </summary>
        public static float WhiteboardShapeThickness
        {
            // The int literal 1 converts implicitly to the float 1.0f.
            get { return 1; }
        }

        /// <summary>
        /// 预设底图每页显示个数
        /// </summary>
        public static int OnePageSystemBoardCount
        {
            // Passed as the page size to BoardConst.GetSystemBoard, this gives pages of eight, so
            // page 1 covers items 8 to 15.
            get { return 8; }
        }

        /// <summary>
        /// 纯色底图每页显示个数
        /// </summary>
        public static int OnePageSolidColorBoardCount
        {
            // With the 12 solid-colour entries, a page size of 4 gives exactly three full pages,
            // indices 0 to 2.
            get { return 4; }
        }

        /// <summary>
        /// 系统模板每页显示个数
        /// </summary>
        public static int OnePageSystemTemplateCount
        {
            // Template page sizes mirror the board ones, 8 and 4, though SystemTemplateMaxCount
            // and UserTemplateMaxCount above return 0.
            get { return 8; }
        }

        /// <summary>
        /// 用户模板每页显示个数
        /// </summary>
        public static int OnePageUserTemplateCount
        {
            get { return 4; }
        }

        /// <summary>
        /// 笔画颜色数组变量
        /// </summary>
        public static DradarelRgb24[] PenColors
        {
            get
            {
                // A new array of new colour values is built on every read, so callers can modify
                // what they get without affecting later reads. Index order is black, white, red,
                // blue, green, yellow.
                var colors = new[]
                                {
                                    new DradarelRgb24
                                        {
                                            r = 0,
                                            g = 0,
                                            b = 0
                                        },
                                    new DradarelRgb24
                                        {
                                            r = 255,
                                            g = 255,
                                            b = 255
                                        },
                                    new DradarelRgb24
                                        {
                                            r = 255,
                                            g = 0,
                                            b = 0
                                        },
                                    new DradarelRgb24
                                        {
                                            r = 0,
                                            g = 0,
                                            b = 255
                                        },
                                    new DradarelRgb24
                                        {
                                            r = 0,
                                            g = 255,
                                            b = 0
                                        },
                                    new DradarelRgb24
                                        {
                                            r = 255,
                                            g = 255,
                                            b = 0
                                        }
                                };

                return colors;
            }
        }

        /// <summary>
        /// 最大的图片尺寸
        /// </summary>
        public static DradarelSize MaxImageSize
        {
            // 640 by 480, smaller than MaxAllowPicSize below (1123 by 630).
            get
            {
                // A new DradarelSize is built on every read.
                return new DradarelSize
                           {
                               w = 640, 
                               h = 480
                           };
            }
        }

        /// <summary>
        /// 能插入的最大的图片尺寸
        /// </summary>
        public static DradarelSize MaxAllowPicSize
        {
            get
            {
                // Follows WhiteboardWidth and WhiteboardHeight, so an inserted picture may be as
                // large as the whole board, currently 1123 by 630.
                return new DradarelSize
                           {
                               w = WhiteboardWidth, 
                               h = WhiteboardHeight
                           };
            }
        }

        /// <summary>
        /// 自动保存的提示语
        /// </summary>
        public static string AutoSaveNotifyMsg
        {
            get
            {
                // Recovery prompt after an abnormal exit; it warns that restoring from the
                // temporary file cannot be undone.
                return "上次异常退出，是否从自动保存的临时文件恢复？（该操作不可撤消）";
            }
        }

        /// <summary>
        /// 课件标签为空的显示的字符串
        /// </summary>
        public static string NullTagStr
        {
            get
            {
                return "无";
            }
        }

        /// <summary>
        /// 官网
        /// </summary>
        public static string OfficialWebsite
        {
            get
            {
                return "http://www.lessons.example/";
            }
        }

        /// <summary>
        /// 网易云信AppKey
        /// </summary>
        public static string NeAppKey
        {
            get
            {
                // Returned as a literal, so every caller gets the same key, and changing it means
                // rebuilding.
                return "YOUR_NIM_APP_KEY";
            }
        }

        /// <summary>
        /// 获取用户协议
        /// </summary>
        /// <returns>
        /// 用户协议
        /// </returns>
        public static string GetUserAgreement()
        {
            // The path is the base directory concatenated with a fixed file name, with no
            // separator added. SitePathConst.BaseDirectoryPath must therefore end with a separator
            // for the file to resolve inside that directory.
            var filePath = SitePathConst.BaseDirectoryPath + @"用户协议.txt";
            // A missing file returns an empty string without logging, so callers cannot tell a
            // missing file from an empty or unreadable one.
            if (!File.Exists(filePath))
            {
                return string.Empty;
            }

            // The file can still disappear or be locked between the existence check and the read;
            // that case ends up in the catch below.
            try
            {
                // Encoding.Default is the system's active ANSI code page on .NET Framework and
                // UTF-8 on .NET Core and later. A file saved in a different encoding may read
                // wrongly, unless it starts with a byte order mark, which ReadAllText honours.
                var content = File.ReadAllText(filePath, Encoding.Default);
                return content;
            }
            catch (Exception ex)
            {
                // Read failures are logged and then turned into an empty string, the same result a
                // missing file gives.
                LogHelper.WriteException(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// 积分最大个数
        /// </summary>
        public static int MaxStudentScore
        {
            get { return 5; }
        }

        /// <summary>
        /// 机构代码错误
        /// </summary>
        public static string AgencyCodeError
        {
            get { return "该机构代码不存在，请重新输入"; }
        }

        /// <summary>
        /// 切换到学习端
        /// </summary>
        public static string RoleToStudentStr
        {
            // RoleToStudentStr and RoleToTeacherStr below label the two directions of the role
            // switch.
            get { return "切换到学习端"; }
        }

        /// <summary>
        /// 切换到授课端
        /// </summary>
        public static string RoleToTeacherStr
        {
            get { return "切换到授课端"; }
        }

        /// <summary>
        /// 认证中提示
        /// </summary>
        public static string AuthenticatingPrompt
        {
            // Both authentication prompts begin with six spaces that are part of the returned
            // text, so trimming them changes it.
            get { return "      您的验证信息正在审核中，请耐心等待。"; }
        }

        /// <summary>
        ///  未认证提示
        /// </summary>
        public static string UnauthenticatedPrompt
        {
            get { return "      您的账号还未通过验证，通过简短的验证环节，便能开通班级！"; }
        }

        /// <summary>
        /// 用户协议
        /// </summary>
        public static string UserProtocol
        {
            // Returns a web address for the agreement page, whereas GetUserAgreement above reads
            // agreement text from a local file.
            get { return "https://portal.lessons.example/pages/GnuGpl.aspx"; }
        }

        /// <summary>
        /// 隐私政策
        /// </summary>
        public static string PrivacyPolicy
        {
            get { return "https://portal.lessons.example/pages/Protocol?name=yinsizhengce"; }
        }

        /// <summary>
        /// 分享用户文件上传提示
        /// </summary>
        public static string ShareUploadPrompt
        {
            get { return "分享本地课件需要先将课件上传到云，是否确定上传?"; }
        }

        /// <summary>
        /// 对于用户没有会话权限
        /// </summary>
        public static string NoPermissionHint
        {
            get { return "与该用户的交流权限已关闭，不能发送消息！"; }
        }

        /// <summary>
        /// 认证中字符串
        /// </summary>
        public static string AuthRequestingString
        {
            get { return "您已提交认证资料，等待系统审核。"; }
        }

        /// <summary>
        /// 认证失败字符串
        /// </summary>
        public static string AuthFailureString
        {
            get { return "您的认证申请不通过，请联系管理员。"; }
        }

        /// <summary>
        /// 录屏启动采集音频错误提示
        /// </summary>
        public static string RecorderAudioCaptureFailed
        {
            get { return "启动音频采集失败，请检查设备是否正常。"; }
        }

        /// <summary>
        /// 班级消息为空
        /// </summary>
        public static string NoHadClassInMsgCenter
        {
            // Empty-state text for the message centre when no class is available; the group
            // version follows.
            get { return "您还没有开通班级或班级没有开通交流权限"; }
        }

        /// <summary>
        /// 群组消息为空
        /// </summary>
        public static string NoHadGroupInMsgCenter
        {
            get { return "您所在班级没有加入交流群或没有开通交流群权限"; }
        }

        /// <summary>
        /// 视频转码失败
        /// </summary>
        public static string VideoConvertFailed
        {
            // Short status text for a failed conversion, returned unchanged on every read.
            get { return "转码失败"; }
        }
    }
}
