/*
 * Enumerations and one packed struct that describe whiteboard shapes for the native layer:
 * animation effects, audio/video playback state, background patterns, Office file kinds, the
 * selected-shape record, shape and action kinds, and pen modes. The selected-shape record nests
 * DradarelPolygon, so its size depends on that struct's packing too.
 */
using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger.Whiteboard
{
    /// <summary>
    /// 动画效果类型
    /// </summary>
    public enum DradarelAnimateEffectType
    {
        None = 0,
        Fade = 1
    }

    /// <summary>
    /// 音视频墨迹状态
    /// </summary>
    public enum DradarelAvShapeState
    {
        /// <summary>
        /// This is the state argument of AvControlListShapeStateChangedEventHandle; its default int
        /// base gives it the same size as the native int argument.
        /// </summary>
        None = 0,
        Paused = 1,
        Playing = 2
    }

    /// <summary>
    /// 背景样式类型
    /// </summary>
    public enum DradarelBackgroundPatternType
    {
        /// <summary>
        /// Starts at None = 0. DradarelWhiteboardInitInfo carries the chosen value in a single
        /// byte, so the value is cast when it is stored there.
        /// </summary>
        None = 0,
        PureWhite = 1,
        Greenboard = 2,
        Blackboard = 3
    }

    /// <summary>
    /// Office类型
    /// </summary>
    public enum DradarelMsOfficeFileType
    {
        DradarelMsOfficeFileTypeNone = 0,
        DradarelMsOfficeFileTypePpt = 1,
    }

    /// <summary>
    /// 选中的墨迹信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DradarelSelectedShape
    {
        /// <summary>
        /// With Pack=1 there is no padding: id is at offset 0, type at 2 and the image pointer at
        /// 4. Pos follows the pointer, at 8 in a 32-bit process or 12 in a 64-bit one.
        /// </summary>
        public UInt16 id;
        /// <summary>
        /// A 16-bit field, so a DradarelType or DradarelSelectedShapeType value must be cast to and
        /// from UInt16.
        /// </summary>
        public UInt16 type;
        public IntPtr image;
        /// <summary>
        /// Three packed short points, six bytes in all.
        /// </summary>
        public DradarelPolygon Pos;
    };

    /// <summary>
    /// 墨迹类型
    /// </summary>
    public enum DradarelType
    {
        /// <summary>
        /// Values fall into bands: 0 and 1 for none and module, 21 to 24 for shape kinds, and 81 to
        /// 91 for action kinds.
        /// </summary>
        DradarelTypeNone = 0,
        ModuleWhiteboard = 1,

        ShapeTypeStroke = 21,
        ShapeTypeImage = 22,
        ShapeTypeRaserStroke = 23,
        ShapeTypeIconIndicator = 24,

        ActionTypeUndoRedo = 81,
        ActionTypeBackgroundPattern = 82,
        ActionTypePageAppend = 83,
        ActionTypePageSwitch = 84,
        ActionTypeScreenAppend = 85,
        ActionTypeScreenVScroll = 86,
        ActionTypeInsert = 87,
        ActionTypeErase = 88,
        ActionTypePosition = 89,

        ActionTypeRaserStroke = 90,
        ActionTypeIconIndicator = 91,
    };

    /// <summary>
    /// 笔的类型
    /// </summary>
    public enum DradarelPenMode : int {
        /// <summary>
        /// Values run from 0 to 5, with Chalk as the default 0.
        /// </summary>
        Chalk = 0,          ///粉笔
        Pen = 1,            ///钢笔
        Fluorescence = 2,   ///荧光笔
        Erase = 3,          ///擦除笔
        Laser = 4,          ///激光笔
        IconIndicator= 5,   ///图片注释
    };
}
