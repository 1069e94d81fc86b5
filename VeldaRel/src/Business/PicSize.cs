/*
 * Maps a picture size to its short prefix string: Large gives "3_", Medium "2_" and Small "1_".
 */
namespace VeldaRel.Business
{
    public class PicSize
    {
        public enum SizeType { Large = 0, Medium = 1, Small = 2 }

        public static string GetSizeString(SizeType size)
        {
            // This initial value also covers enum values outside the three names, so (SizeType)7
            // yields "1_".
            string str = "1_";  //小图

            switch (size)
            {
                case SizeType.Large:  //大图
                    str = "3_";
                    break;
                case SizeType.Medium: //中图
                    str = "2_";
                    break;
                case SizeType.Small: //小图
                    str = "1_";
                    break;
                default:
                    break;
            }

            return str;
        }
    }
}
