using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace VeldaRel.Bridger.Whiteboard
{
    /// <summary>
    /// 笔迹点
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct DradarelPressurePoint
    {
        /// <summary>
        /// Pack=1 keeps this at 5 bytes (x at 0, y at 2, Pressure at 4) with no padding. Field
        /// order must match the native side.
        /// </summary>
        public short x, y;
        public byte Pressure;
    }

    /// <summary>
    /// 点
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelPoint
    {
        /// <summary>
        /// Four bytes. Coordinates are 16-bit, so values outside -32768 to 32767 do not fit.
        /// </summary>
        public short x, y;
    }

    /// <summary>
    /// 浮点坐标点
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelPointF
    {
        public float X, Y;
    }

    /// <summary>
    /// 尺寸
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelSize
    {
        public int w, h;
    }

    /// <summary>
    /// 图片格式
    /// </summary>
    public enum DradarelPixelFormat : int
    {
        /// <summary>
        /// Values are grouped by tens and travel as a 32-bit int in DradarelImage. Keep the existing
        /// numbers when adding a format.
        /// </summary>
        None = 0, ///保留
        Gray = 1,/// 8位灰度图。

        Rgb24 = 10, /// 布局 RGB。
        Bgr24 = 11, /// 布局 BGR。

        Rgba32 = 20,/// 布局 RGBA。
        Argb32 = 21, /// 布局 RGBA。 

        Bgra32 = 22,/// 布局 BGRA。

    }

    /// <summary>
    /// RGB
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelRgb24
    {
        /// <summary>
        /// Three bytes in r, g, b order, with no padding.
        /// </summary>
        public byte r;
        public byte g;
        public byte b;
    };

    /// <summary>
    /// 图片
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelImage
    {
        /// <summary>
        /// With Pack=1 the fields sit back to back: pixel_format at 0 and data at 4. Width, height
        /// and pitch follow the pointer, whose size depends on process bitness.
        /// </summary>
        public DradarelPixelFormat pixel_format;
        /// ptr[0]的地址 指向第一个像素的byte
        public IntPtr data; 
        public int width;   ///宽
        public int height;  ///高
        /// <summary>
        /// Row y starts at data + y * pitch. Pitch may exceed width times bytes per pixel; a 100
        /// pixel wide Bgra32 row needs at least 400 bytes.
        /// </summary>
        public int pitch;   ///一行的字节数
    };

    /// <summary>
    /// 画笔颜色
    /// </summary>
    public enum DradarelPenColor : int {
            /// <summary>
            /// Values are implicit: Black is 0 and Yellow is 5.
            /// </summary>
            Black,  ///黑色
            White,  ///白色
            Red,    ///红色
            Blue,   ///蓝色
            Green,  ///绿色
            Yellow, ///黄色
    };

    /// <summary>
    /// 笔迹段信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelStrokeSegment
    {
        /// <summary>
        /// count is 16-bit, so one segment holds at most 65535 points. With Pack=1 the pointer
        /// follows it at offset 2.
        /// </summary>
        public UInt16 count; ///一段笔迹的总点数
        public IntPtr points; ///笔迹点集
        /// <summary>
        /// The native side reads one byte here, not the 4-byte Win32 BOOL a bool marshals to by
        /// default.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool last_segment; ///每一笔(Down->Move->...->Up)的最后一段
        public UInt16 time; ///笔迹动作时间
    };

    /// <summary>
    /// 图片注释类型
    /// </summary>
    public enum DradarelIndicatorIconType : int
    {
        IndicatorIconNone = 0, ///保留
        IndicatorIconArrow = 1,///箭头
        IndicatorIconLightCircle = 2, ///光圈

    };

    /// <summary>
    /// 白板模式
    /// </summary>
    public enum DradarelWhiteboardMode : int {
        None = 0,
        Edit = 1,       ///编辑模式
        Play = 2,       ///播放模式
    };

    /// <summary>
    /// 白板编辑模式
    /// </summary>
    public enum DradarelWhiteboardEditMode : int {
        None = 0,
        Select = 1,     ///选择
        Pen = 2,        ///画笔
        Erase = 3,      ///擦除
        Indicator = 4,  ///指示
    };

    /// <summary>
    /// 白板页类型
    /// </summary>
    public enum DradarelWhiteboardPageType : int {
        /// <summary>
        /// The template members take the implicit values 1, 2 and 3 in order.
        /// </summary>
        DradarelWhiteboardPageTypeNone = 0,
        DradarelWhiteboardPageTypeTemplateHead,
        DradarelWhiteboardPageTypeTemplateMid,
        DradarelWhiteboardPageTypeTemplateTail,
    };

    /// <summary>
    /// 固定位置
    /// </summary>
    public enum DradarelFixedPos : int {
        /// <summary>
        /// The numbers jump from 1 to 20 to 40, so use the named members rather than counting.
        /// </summary>
        DradarelFixedPosNone = 0,    ///为非特殊固定位置
        DradarelFixedPosOriginSizeAndCenter = 1, ///原始大小居中
        DradarelFixedPosKeepAspectRatioAndFitFullScreenAndCenter = 20, ///按比例适合全屏并居中
        DradarelFixedPosFitFullScreen = 40, ///适合全屏显示
    };

    /// <summary>
    /// 背景样式
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelWhiteboardBackgroundPattern
    {
        /// <summary>
        /// Pack=1 puts the filename pointer directly after the one-byte pattern, at offset 1.
        /// </summary>
        public byte pattern;///背景样式
        public IntPtr filename;  ///自定义时才有此字段，填写路径
        public IntPtr thumbnail; ///自定义时才有此字段，填写路径
    }

    /// <summary>
    /// 墨迹选中类型
    /// </summary>
    public enum DradarelSelectedShapeType : int {
        /// <summary>
        /// Stroke to IconIndicator share the values 21 to 24 with the ShapeType members of DradarelType.
        /// </summary>
        Stroke = 21,///笔迹
        Image = 22, ///图片
        RaserStroke = 23,   ///激光笔
        IconIndicator = 24, ///图片注释
        PolygonGraphics = 25, ///多边形
        CircleGraphics = 26,  ///图形
        Text = 27, ///文本墨迹
        Gif = 30, ///Gif墨迹
    };


    /// <summary>
    ///  白板初始化信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct DradarelWhiteboardInitInfo
    {
        /// <summary>
        /// Pack=1 leaves no padding, so the byte fields and the 3-byte color shift every later
        /// offset.
        /// </summary>
        public DradarelSize display_resolution;  ///显示分辨率
        public float lp2dp_scale_x;         ///逻辑到显示的比例x
        public float lp2dp_scale_y;         ///逻辑到显示的比例y
        public DradarelWhiteboardMode mode;      ///白板模式
        public DradarelWhiteboardEditMode edit_mode;///白板编辑模式
        /// <summary>
        /// These are stored as bytes, so DradarelPenMode and DradarelBackgroundPatternType values need a cast
        /// down; all their members fit in a byte.
        /// </summary>
        public byte default_pen_mode;       ///画笔类型
        public byte default_pen_size;       ///画笔粗细
        public DradarelRgb24 default_pen_color;  ///画笔颜色
        public byte default_background_pattern; ///默认背景
        public int max_screen_count;        ///最大屏数
        public DradarelWhiteboardResolutionStandard resolution_standard; ///分辨率规格
    };

    /// <summary>
    /// 分辨率规格
    /// </summary>
    public enum DradarelWhiteboardResolutionStandard : int
    {
        DradarelWhiteboardResolutionStandardNone = 0, ///为当前模板默认
        DradarelWhiteboardResolutionStandard169 = 1,///16:9类型
        DradarelWhiteboardResolutionStandard89 = 2,  ///8:9类型
        DradarelWhiteboardResolutionStandard329 = 3,///32:9类型
    }
 

    /// <summary>
    /// 插入页类型
    /// </summary>
    public enum DradarelWhiteboardInsertPageType : int
    {
        /// <summary>
        /// BehindCurrent and First take the implicit values 2 and 3.
        /// </summary>
        None = 0,

        /// @brief 在当前页面之前插入页面。
        ///
        /// @see dradarel_whiteboard_insert_page.
        
        /// <summary>
        /// 在当前页面之前插入页面
        /// </summary>
        BeforeCurrent = 1 ,

        /// @brief 在当前页面之后插入页面
        ///
        /// @see dradarel_whiteboard_insert_page.
       
        /// <summary>
        /// 在当前页面之后插入页面
        /// </summary>
        BehindCurrent ,

        /// @brief 在电子白板第一页之前插入页面
        /// 如果当前页面是第一页时，效果与WKT_WHITEBOARD_INSERT_PAGE_BEHIND一样
        /// @see dradarel_whiteboard_insert_page.
        
        /// <summary>
        /// 在电子白板第一页之前插入页面
        /// 如果当前页面是第一页时，效果与WKT_WHITEBOARD_INSERT_PAGE_BEHIND一样
        /// </summary>
        First ,
    };

    /// <summary>
    /// 删除页类型
    /// </summary>
    public enum DradarelWhiteboardRemovePageType : int {
        /// <summary>
        /// Current is implicitly 1.
        /// </summary>
        None = 0,
        
        /// @brief 删除正在显示的页面。
       
        Current, /// 删除当前显示的页面
    };
}
