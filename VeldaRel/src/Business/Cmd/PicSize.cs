/*
 * Maps an avatar size to its file prefix: Large gives "3_", Medium "2_" and Small "1_". Any value
 * outside the enum, such as a cast integer, keeps the initial "1_" default.
 */
namespace VeldaRel.Business.Cmd
{
    /// <summary>
    /// 头像图片大小
    /// </summary>
    public class PicSize
    {
        public enum SizeType
        {
            Large,
            Medium,
            Small
        }

        public static string GetSizeString(SizeType size)
        {
            string picSize = "1_";
            switch (size)
            {
                case SizeType.Large:
                    picSize = "3_";
                    break;
                case SizeType.Medium:
                    picSize = "2_";
                    break;
                case SizeType.Small:
                    picSize = "1_";
                    break;
            }
            return picSize;
        }
    }
}
