/*
 * Fetches a school's image list for an account and user type, always asking for image type 2, and
 * then turns each image name into a full path.
 */
using System.Linq;

namespace VeldaRel.Business.Cmd
{
    using System;

    using Params;

    using Model;

    public class CommandOfGetSchoolImageList : Command<ClientResult<SchoolImageListModel>>
    {
        public CommandOfGetSchoolImageList()
        {
            Uid = 76;
            WithoutToken = true;
            Type = RequestType.Get;
        }

        public override String Uri()
        {
            var param = UriParam as SchoolImageListParams;
            // UriParam must be a SchoolImageListParams. AccountId and UserType are appended as
            // their string forms.
            var url = "api/Account/GetSchoolImageList3?accountId=" + param.AccountId + "&imagetype=2" + "&usertype=" + param.UserType;
            return url;
        }

        protected override void HandleResponseContent(String json)
        {
            base.HandleResponseContent(json);
            if (LoadResult == Business.Enum.LoadResult.Successed)
            {
                var model = (SchoolImageListModel) this.Model;
                var url = model.SchoolImageUrl;
                // Runs only after a successful parse. Blank names are left alone; others get
                // SchoolImageUrl as a prefix, so a base "img/" and name "a.png" become
                // "img/a.png".
                foreach (var image in model.ImageList.Where(t => !String.IsNullOrWhiteSpace(t.Name)))
                {
                    image.Name = url + image.Name;
                }
            }
        }
    }
}
