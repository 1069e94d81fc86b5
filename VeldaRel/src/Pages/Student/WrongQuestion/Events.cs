namespace VeldaRel.Pages.Student.WrongQuestion
{
    using System.Windows.Media.Imaging;

    /// <summary>
    /// 查看文本
    /// </summary>
    /// <param name="text"></param>
    public delegate void WatchCorrentAnswerTextEventHandle(string text);

    /// <summary>
    /// 查看大图
    /// </summary>
    /// <param name="image"></param>
    public delegate void LookPictureEventHandle(BitmapImage image);
}
