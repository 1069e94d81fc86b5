/*
 * One numbering shared by module, shape and action kinds, with gaps between the groups: 1, then 21
 * to 24, then 81 to 91. Every member after None has an explicit value, so reordering keeps the
 * codes, and a new member needs an unused value.
 */
namespace VeldaRel.Bridger
{
    public enum DradarelType
    {
        DradarelTypeNone,

        // modules
        ModuleWhiteboard = 1,

        // whiteboard shape type
        ShapeTypeStroke = 21,

        ShapeTypeImage = 22,

        ShapeTypeRaserStroke = 23,

        ShapeTypeIconIndicator = 24,

        // whiteboard action type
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

        ActionTypeIconIndicator = 91
    }
}
