/*
 * Base for paged lists: it keeps the number of pages loaded so far and the page size taken from
 * SiteConst.
 */
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    ///     每页数
    /// </summary>
    public class BasePageList : ViewModelBase
    {
        /// <summary>
        /// Subclasses raise this after each loaded page and set it back to 0 on reset.
        /// </summary>
        protected int _pageIndex = 0;
        public int PageIndex
        {
            get { return _pageIndex; }
        }

        /// <summary>
        ///     默认一页数目
        /// </summary>
        public int OnePageSize = SiteConst.OnePaseSize;
    }
}
