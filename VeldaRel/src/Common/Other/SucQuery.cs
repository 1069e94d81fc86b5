/*
 * Root of the query hierarchy. It holds the Suc flag, copies it in Set, and provides an empty
 * Reset and an always-true IsSameWithDefault for subclasses to extend.
 */
namespace VeldaRel.Common.Other
{
    public class SucQuery
    {
        public bool Suc = false;

        public virtual void Set(SucQuery query)
        {
            Suc = query.Suc;
        }

        public virtual void Reset()
        {
        }

        public virtual bool IsSameWithDefault()
        {
            return true;
        }
    }
}
