/*
 * Builds an image-load task for the logo and starts loading it before returning the task to the
 * caller.
 */
using VeldaRel.Common.Config;
using VeldaRel.Utils.ImageLoad;
using static VeldaRel.ViewModel.Account.PublicBusiness;

namespace VeldaRel.Common.Other
{
    public class LogoManager
    {
        public static ImageTask Create()
        {
            var logoTask = new ImageTask {Type = ThumbnailType.Logo};

            var logo = UserConfigInfos.Instance().LogoName;
            // A configured logo name is appended to RootUrlListModel.SchoolImageUrl and loaded as
            // a remote image. An empty or whitespace name marks the task as a local picture with
            // no URL.
            if (!string.IsNullOrWhiteSpace(logo))
            {
                logoTask.ImgUrl = RootUrlListModel.SchoolImageUrl + logo;
                logoTask.IsLocalPicture = false;
            }
            else
            {
                logoTask.IsLocalPicture = true;
            }
            ImageLoader.LoadImage(logoTask);
            return logoTask;
        }
    }
}
