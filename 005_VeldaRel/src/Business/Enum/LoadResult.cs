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
        AllLoaded
    }
}
