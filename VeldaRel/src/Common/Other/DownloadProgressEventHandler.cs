/*
 * Progress callback that carries a percentage as a double.
 */
using System;
namespace VeldaRel.Common.Other
{
    public delegate void DownloadProgressEventHandler(Double percentage);
}
