/*
 * Completion callback that passes a success flag and an error description.
 */
using System;
namespace VeldaRel.Common.Other
{
    public delegate void DownloadCompletedEventHandler(Boolean successed, String errorDescription);
}
