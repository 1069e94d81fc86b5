using System.Collections.Generic;

namespace VeldaRel
{
    /// <summary>
    /// Declared in the root VeldaRel namespace, not VeldaRel.Business.Model like its neighbours.
    /// Callers need the matching using directive.
    /// </summary>
    public class SchoolImageListModel
    {
        public IList<SchoolImageModel> ImageList { get; set; }

        public int SchoolId { get; set; }

        public string SchoolImageUrl { get; set; }
    }
}
