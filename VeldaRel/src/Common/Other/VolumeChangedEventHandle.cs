/*
 * Callback that reports a new volume as a single-precision float.
 */
using System;
namespace VeldaRel.Common.Other
{
    public delegate void VolumeChangedEventHandle(Single volume);
}
