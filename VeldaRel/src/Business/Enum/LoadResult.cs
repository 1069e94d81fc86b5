using System;
namespace VeldaRel.Business.Enum
{
    public enum LoadResult
    {
        /// <summary>
        /// Failed is 0, so an unset result reads as failed.
        /// </summary>
        Failed,
        Successed,
        AllLoaded,
        /// <summary>
        /// Paged commands' own page states; each command says which page it marks.
        /// </summary>
        SomeMore,
        HasMore,
        More,
        HaveMore,
        NoMore,
        LoadFail = Failed
    }
}
