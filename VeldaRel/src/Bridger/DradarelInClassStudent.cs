/*
 * Wraps a native in-class student object from fc_course_question.dll in one of two modes. The
 * parameterless constructor creates the object with a callback struct and later frees it with
 * ReleaseInClassStudent. The pointer constructor wraps an existing object and drops it with the
 * DradarelRef Release. Native callbacks for state changes, question start and question end are
 * moved onto the WPF dispatcher thread: they run inline if already there, otherwise they are
 * queued with BeginInvoke and 0 is returned to native code. A state change also notifies the
 * registered sponsors under a lock and then empties their list. The remaining public methods pass
 * BasePtr with their arguments to the native library.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Bridger
{
public class DradarelInClassStudent : DradarelRef, IDisposable
{
    #region dllimport

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int CreateInClassStudent(ref IntPtr ptr, DradarelInClassStudentEvent sender);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int ReleaseInClassStudent(ref IntPtr ptr);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int InClassStudentInit(IntPtr ptr, IntPtr path, int id);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int InClassStudentId(IntPtr ptr);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int InClassStudentClose(IntPtr ptr);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int InClassStudentSubmitAnswer(IntPtr ptr, IntPtr question, IntPtr package);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern IntPtr InClassStudentErrorDescription(IntPtr ptr);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern IntPtr InClassStudentInclassGuid(IntPtr ptr);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern IntPtr InClassStudentQuestionGuid(IntPtr ptr);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int InClassStudentTeacherId(IntPtr ptr);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int InClassStudentInclassPassedTime(IntPtr ptr);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int InClassStudentQuestionPassedTime(IntPtr ptr);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern void InClassStudentSetQuestionManager(IntPtr ptr, IntPtr managerPtr);

    [DllImport("fc_course_question.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern IntPtr InClassStudentCalcMD5(IntPtr ptr, IntPtr inclassGuidPtr, IntPtr questionSubactivityGuidPtr, IntPtr questionGuidPtr, int studentId);
    #endregion

    private bool _disposed;
    /// <summary>
    /// Chooses the release path: true means this object created the native student and must free it
    /// with ReleaseInClassStudent.
    /// </summary>
    private readonly bool _isCreate;
    /// <summary>
    /// Keeps the callback struct referenced by this object, so its delegates stay reachable while
    /// the native side may call them.
    /// </summary>
    private DradarelInClassStudentEvent _event;

    /// <summary>
    /// The int each handler returns is passed back to the native callback, but only when the
    /// callback runs on the dispatcher thread.
    /// </summary>
    public delegate int InClassQuestionBeginEventHandle(DradarelInClassStudent inclassStudent, string questionSubactivityGuid, DradarelQuestion question, int answer);
    public delegate int InClassQuestionEndEventHandle(DradarelInClassStudent student, string questionSubactivityGuid, string questionGuid, int code, string errorDescription);
    public delegate int InClassStateChangedEventHandle(DradarelInClassStudent inclassStudent, string inclassGuid, DradarelInClassState state, int code, string errorDescription);

    #region 构造析构函数
    /// <summary>
    /// Guards _inClassStudentSponsors in AddSponsor, RemoveSponsor and the state-change
    /// notification.
    /// </summary>
    private readonly object _locker = new object();
    //课中学生响应器
    private readonly List<IInClassStudentSponsor> _inClassStudentSponsors = new List<IInClassStudentSponsor>();

    public DradarelInClassStudent()
    {
        // Set before Create, so Release later picks the native release function.
        _isCreate = true;
        Create();
        LogHelper.Write(String.Format("Create DradarelInClassStudent:{0}", BasePtr));
    }

    public DradarelInClassStudent(IntPtr ptr, bool addRef)
    {
        // A wrapped pointer is dropped with Release(BasePtr), not ReleaseInClassStudent. With
        // addRef false, the wrapper adopts the caller's reference.
        _isCreate = false;
        BasePtr = ptr;
        if (addRef && ptr != IntPtr.Zero)
        {
            AddRef(BasePtr);
        }
        LogHelper.Write(String.Format("DradarelInClassStudent:{0},addRef:{1}", BasePtr, addRef));
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                //Dispose managed
            }
            // Reached on both the Dispose and finalizer paths, so the native object is freed or
            // dereferenced either way.
            Release();
        }
        _disposed = true;
    }

    private void Release()
    {
        if (BasePtr == IntPtr.Zero) return;
        if (_isCreate)
        {
            LogHelper.Write(String.Format("DradarelReleaseInClassStudent:{0}", BasePtr));
            ReleaseInClassStudent(ref BasePtr);
        }
        else
        {
            LogHelper.Write(String.Format("Release Ref InClassStudent:{0}", BasePtr));
            Release(BasePtr);
        }
        // Zeroing makes any second Release return at the check above.
        BasePtr = IntPtr.Zero;
    }

    ~DradarelInClassStudent()
    {
        Dispose(false);
    }

    #endregion

    #region 回调

    private void Create()
    {
        try
        {
            // The callback fields are bound to this instance's methods, so native events are
            // raised on the object that created the student.
            _event = new DradarelInClassStudentEvent
            {
                InClassStateChangedCallback = InClassStateChangedCallback,
                InClassQuestionBeginCallback = InClassQuestionBeginCallback,
                InClassQuestionEndCallback = InClassQuestionEndCallback
            };
            // Any exception here is logged and swallowed, so the constructor does not throw. The
            // calls that follow then receive whatever BasePtr holds.
            CreateInClassStudent(ref BasePtr, _event);
        }
        catch (Exception e)
        {
            LogHelper.WriteException(e);
        }
    }

    public event InClassStateChangedEventHandle InClassStateChanged;
    protected virtual int OnInClassStateChanged(DradarelInClassStudent inclassstudent, string inclassguid, DradarelInClassState state, int code, string errordescription)
    {
        var handler = InClassStateChanged;
        // Sponsors are notified before the public event and even when no handler is subscribed.
        // The sponsor result is not used.
        InClassStudentSponsor_InClassStateChanged(inclassstudent, inclassguid, state, code, errordescription);
        if (handler != null) return handler(inclassstudent, inclassguid, state, code, errordescription);
        return 0;
    }

    public int InClassStateChangedCallback(IntPtr inclassStudentPtr, IntPtr inclassGuidPtr, DradarelInClassState state, int code, IntPtr errorDescription)
    {
        // On the dispatcher thread the handler runs synchronously, and its return value goes back
        // to native code.
        if (Application.Current.Dispatcher.CheckAccess())
        {
            // Each callback wraps the native pointer in a new wrapper with an added reference,
            // rather than passing this.
            var inclassStudent = inclassStudentPtr == IntPtr.Zero ? null : new DradarelInClassStudent(inclassStudentPtr, true);
            var inclassGuid = DradarelStringConverter.Utf8IntPtrToUnicodeString(inclassGuidPtr);
            // The error text is read as ANSI, while GUID strings are read as UTF-8.
            var msg = Marshal.PtrToStringAnsi(errorDescription);
            var ret = OnInClassStateChanged(inclassStudent, inclassGuid, state, code, msg);
            return ret;
        }
        // Off the dispatcher thread, all arguments are converted now, while the native pointers
        // are in hand, and the handler runs later. Native code gets 0 whatever the handler
        // returns.
        Application.Current.Dispatcher.BeginInvoke(new InClassStateChangedEventHandle(OnInClassStateChanged),
                inclassStudentPtr == IntPtr.Zero ? null : new DradarelInClassStudent(inclassStudentPtr, true),
                DradarelStringConverter.Utf8IntPtrToUnicodeString(inclassGuidPtr),
                state, code, Marshal.PtrToStringAnsi(errorDescription));
        return 0;
    }

    public event InClassQuestionBeginEventHandle InClassQuestionBegin;
    protected virtual int OnInClassQuestionBegin(DradarelInClassStudent inclassStudent, string questionSubactivityGuid, DradarelQuestion question, int answer)
    {
        var handler = InClassQuestionBegin;
        if (handler != null) return handler(inclassStudent, questionSubactivityGuid, question, answer);
        return 0;
    }
    public int InClassQuestionBeginCallback(IntPtr studentPtr, IntPtr questionSubactivityGuidPtr, IntPtr questionPtr, int answer)
    {
        if (Application.Current.Dispatcher.CheckAccess())
        {
            var inclassStudent = studentPtr == IntPtr.Zero ? null : new DradarelInClassStudent(studentPtr, true);
            // A non-zero question pointer is wrapped with an added reference, and a zero one
            // becomes null.
            var question = questionPtr == IntPtr.Zero ? null : new DradarelQuestion(questionPtr, true);
            var sactivityGuid = DradarelStringConverter.Utf8IntPtrToUnicodeString(questionSubactivityGuidPtr);
            var ret = OnInClassQuestionBegin(inclassStudent, sactivityGuid, question, answer);
            return ret;
        }
        // Arguments are listed in the delegate's order: student, subactivity GUID, question,
        // answer.
        Application.Current.Dispatcher.BeginInvoke(new InClassQuestionBeginEventHandle(OnInClassQuestionBegin),
            studentPtr == IntPtr.Zero ? null : new DradarelInClassStudent(studentPtr, true),
            DradarelStringConverter.Utf8IntPtrToUnicodeString(questionSubactivityGuidPtr),
            questionPtr == IntPtr.Zero ? null : new DradarelQuestion(questionPtr, true),
            answer);
        return 0;
    }

    public event InClassQuestionEndEventHandle InClassQuestionEnd;
    protected virtual int OnInClassQuestionEnd(DradarelInClassStudent student, string questionSubactivityGuid, string questionguid, int code, string errordescription)
    {
        var handler = InClassQuestionEnd;
        if (handler != null) return handler(student, questionSubactivityGuid, questionguid, code, errordescription);
        return 0;
    }

    public int InClassQuestionEndCallback(IntPtr studentPtr, IntPtr questionSubactivityGuidPtr, IntPtr questionGuidPtr, int code, IntPtr errorDescriptionPtr)
    {
        if (Application.Current.Dispatcher.CheckAccess())
        {
            var student = studentPtr == IntPtr.Zero ? null : new DradarelInClassStudent(studentPtr, true);
            var questionSubactivityGuid = DradarelStringConverter.Utf8IntPtrToUnicodeString(questionSubactivityGuidPtr);
            var questionGuid = DradarelStringConverter.Utf8IntPtrToUnicodeString(questionGuidPtr);
            var errorDescription = Marshal.PtrToStringAnsi(errorDescriptionPtr);
            var ret = OnInClassQuestionEnd(student, questionSubactivityGuid, questionGuid, code, errorDescription);
            return ret;
        }
        // Both GUIDs are read as UTF-8 and the error text as ANSI, before queuing.
        Application.Current.Dispatcher.BeginInvoke(new InClassQuestionEndEventHandle(OnInClassQuestionEnd),
            studentPtr == IntPtr.Zero ? null : new DradarelInClassStudent(studentPtr, true),
            DradarelStringConverter.Utf8IntPtrToUnicodeString(questionSubactivityGuidPtr),
            DradarelStringConverter.Utf8IntPtrToUnicodeString(questionGuidPtr),
            code,
            Marshal.PtrToStringAnsi(errorDescriptionPtr));
        return 0;
    }

    #endregion

    #region 公共接口

    public int Init(string path, int id)
    {
        // The folder is created if missing, so native initialization receives an existing path.
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }
        // The path is passed as an ANSI string, with the id.
        var ret = InClassStudentInit(BasePtr, Marshal.StringToHGlobalAnsi(path), id);
        return ret;
    }

    public int Close()
    {
        var ret = InClassStudentClose(BasePtr);
        return ret;
    }

    public int Id()
    {
        var id = InClassStudentId(BasePtr);
        return id;
    }

    public int SubmitAnswer(DradarelQuestion question, DradarelAnswerPackage package)
    {
        // question and package must not be null, because their Ptr() is called before the native
        // call.
        var ret = InClassStudentSubmitAnswer(BasePtr, question.Ptr(), package.Ptr());
        return ret;
    }

    public string ErrorDescription()
    {
        var ptrString = InClassStudentErrorDescription(BasePtr);
        var path = Marshal.PtrToStringAnsi(ptrString);
        return path;
    }

    public string InclassGuid()
    {
        var ptrString = InClassStudentInclassGuid(BasePtr);
        var ret = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptrString);
        return ret;
    }

    public string QuestionGuid()
    {
        var ptrString = InClassStudentQuestionGuid(BasePtr);
        var ret = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptrString);
        return ret;
    }

    public int TeacherId()
    {
        var id = InClassStudentTeacherId(BasePtr);
        return id;
    }

    public int InclassPassedTime()
    {
        var time = InClassStudentInclassPassedTime(BasePtr);
        return time;
    }

    public int QuestionPassedTime()
    {
        var time = InClassStudentQuestionPassedTime(BasePtr);
        return time;
    }

    public void SetQuestionManager(DradarelQuestionManager manager)
    {
        // manager must not be null.
        InClassStudentSetQuestionManager(BasePtr, manager.Ptr());
    }

    public string CalcMD5(string inclassGuid, string questionSubactivityGuid, string questionGuid, int studentId)
    {
        // All three GUIDs are converted to UTF-8 pointers before the native call.
        var inclassGuidConvert = new String2Utf8PtrConverter(inclassGuid);
        var questionSubactivityGuidConvert = new String2Utf8PtrConverter(questionSubactivityGuid);
        var questionGuidConvert = new String2Utf8PtrConverter(questionGuid);
        var ptr = InClassStudentCalcMD5(BasePtr, inclassGuidConvert.Ptr(), questionSubactivityGuidConvert.Ptr(), questionGuidConvert.Ptr(), studentId);
        // The returned UTF-8 pointer is converted to a .NET string.
        var md5 = DradarelStringConverter.Utf8IntPtrToUnicodeString(ptr);
        return md5;
    }
    #endregion

    #region 响应器接口

    private int InClassStudentSponsor_InClassStateChanged(DradarelInClassStudent inclassStudent, string inclassGuid, DradarelInClassState state, int code, string errorDescription)
    {
        lock (_locker)
        {
            // FunConst.CloseOtherWindow runs first, inside the lock, before any sponsor is told.
            FunConst.CloseOtherWindow();
            foreach (var inClassStudentSponsor in _inClassStudentSponsors)
            {
                // Each sponsor receives only the new state. It must not call AddSponsor or
                // RemoveSponsor from here, since the list is being enumerated.
                inClassStudentSponsor.InClassStateChanged(state);
            }
            // The list is emptied after every state change, so a sponsor hears at most one change
            // and must be added again to hear another.
            _inClassStudentSponsors.Clear();
        }
        return 0;
    }

    public void AddSponsor(IInClassStudentSponsor sponsor)
    {
        lock (_locker)
        {
            // Sponsors are kept only when the configured user type is Student; for any other user
            // the call does nothing.
            if (App.UserConfigInfos().UserType == UserType.Student)
            {
                _inClassStudentSponsors.Add(sponsor);
            }
        }
    }

    public void RemoveSponsor(IInClassStudentSponsor sponsor)
    {
         lock (_locker)
         {
             // Removing a sponsor that is not in the list leaves the list unchanged.
             _inClassStudentSponsors.Remove(sponsor);
         }
    }
    #endregion
}
}
