using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class NePersonClassListModel
    {
        public int ClassId { get; set; }

        public string ClassName { get; set; }

        public string GroupId { get; set; }

        /// <summary>
        /// Declared string here, while NeClassListModel.NESign is int. Copying between the two
        /// needs a conversion.
        /// </summary>
        public string NESign { get; set; }

        public IList<NePersonModel> PersonList { get; set; }
    }
}
