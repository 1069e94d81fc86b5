/*
 * Notice update callback that passes a message and a date, both as strings.
 */
using System;
namespace VeldaRel.Views.Common.Notice
{
    public delegate void NoticeUpdateEventHandle(String msg, String date);
}
