using System.Collections.Generic;
using VeldaRel.Business.Model;

namespace VeldaRel
{
    public class SchoolImageListModel
    {
        public IList<SchoolImageModel> ImageList { get; set; }

        public int SchoolId { get; set; }

        public string SchoolImageUrl { get; set; }
    }
}
