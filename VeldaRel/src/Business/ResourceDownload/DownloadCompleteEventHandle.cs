/*
 * Download completion callback that passes an id, a type and a count as 32-bit ints.
 */
using System;
namespace VeldaRel.Business.ResourceDownload
{
    public delegate void DownloadCompleteEventHandle(Int32 id, Int32 type, Int32 count);
}
