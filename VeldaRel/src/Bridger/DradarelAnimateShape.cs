using System;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// An animation placed on the whiteboard. Adds nothing to DradarelAvShape.
    /// </summary>
    public class DradarelAnimateShape : DradarelAvShape
    {
        public DradarelAnimateShape(IntPtr ptr, bool addRef) : base(ptr, addRef)
        {
        }
    }
}
