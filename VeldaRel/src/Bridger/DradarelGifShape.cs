using System;
using System.Windows;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// Adds nothing to DradarelAvShape. The constructor forwards the pointer and addRef unchanged.
    /// </summary>
    public class DradarelGifShape : DradarelAvShape
    {
        public DradarelGifShape(IntPtr ptr, bool addRef) : base(ptr, addRef)
        {

        }
    }
}
