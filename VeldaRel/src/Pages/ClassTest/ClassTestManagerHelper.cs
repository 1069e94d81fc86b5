/*
 * Upload and course callbacks for class tests. They report step text, progress as a double, a
 * completion that pairs an UploadResultType (Failed, Completed or Cancel) with an error message,
 * and guid-based notifications.
 */
using System;
using System.Windows.Media.Animation;
using VeldaRel;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Pages.CommonControl;
using VeldaRel.Pages.Common;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.ViewModel;

namespace VeldaRel.Pages.ClassTest
{
    public delegate void UploadStepEventHandle(String step);

    public delegate void UploadProgressEventHandle(double progress);

    public delegate void UploadCompletedEventHandle(UploadResultType action, String errorMessage);

    public delegate void MoveCourseFromAssociateCourseManagerNotifyEventHandle(string guid);

    /// <summary>
    /// Unlike the handlers beside it, this one returns an int to whoever raises it.
    /// </summary>
    public delegate int AppendScreenCaptureQuestionEventHandle(string guid);
}
