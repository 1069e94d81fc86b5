/*
 * Load outcomes in which the default 0 is Failed and AllLoaded is 2.
 */
namespace VeldaRel.Common
{
    public enum LoadResult
    { Failed = 0, Successed = 1, AllLoaded = 2 }
}
