using System;
using System.IO;

namespace VeldaRel.Business.Params
{
    public class ClassImageFilePamras
    {
        public string FileName { get; set; }

        /// <summary>
        /// As in AuthFileParams, this class never disposes the stream. The creator owns it.
        /// </summary>
        public MemoryStream Stream { get; set; }
    }
}
