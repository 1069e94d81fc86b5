using System;
using System.IO;

namespace VeldaRel.Business.Params
{
    public class AuthFileParams
    {
        public string FileName { get; set; }

        /// <summary>
        /// The class does not implement IDisposable, so it never disposes this stream. Whoever
        /// creates the stream owns its lifetime and its read position.
        /// </summary>
        public MemoryStream Stream { get; set; }
    }
}
