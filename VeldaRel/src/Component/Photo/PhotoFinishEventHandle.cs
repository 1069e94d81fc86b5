using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using sysImg = System.Drawing.Image;
namespace VeldaRel.Component.Photo
{
    /// <summary>
    /// 拍照完成事件
    /// </summary>
    /// <param name="ok">是否拍照成功</param>
    /// <param name="image">返回的图片地址</param>
    public delegate void PhotoFinishEventHandle(Boolean ok, BitmapImage image);
}
