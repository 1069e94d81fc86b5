/*
 * Offers the same script-calling extensions as ChromiumBrowserFunc, but on HtmlChromiumBrowser,
 * passing its Chromium property, a CefSharp WinForms browser, to the private EvaluateScript; it
 * adds control of the Answer and Mark layers. Calls run on the WPF application dispatcher and wait
 * for the page's reply, and each public extension except ShowHtmlTurnLeftRightButton logs
 * exceptions instead of throwing. QuestionHtmlCallbackObjectForJs carries traffic the other way:
 * its methods for previous and next question and for picture choice are re-posted onto the WPF
 * dispatcher and raised as .NET events.
 */
using CefSharp;
using CefSharp.WinForms;
using VeldaRel.Common.Const;
using VeldaRel.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace VeldaRel.Component.QuestionHtml
{
    /// <summary>
    /// Extensions on HtmlChromiumBrowser; the wrapper is used only to read Chromium, directly or
    /// through SetHidenOrShow.
    /// </summary>
    public static class HtmlChromiumBrowserFunc
    {
        #region private method
        /// <summary>
        /// Same contract as in ChromiumBrowserFunc, for the WinForms control: a null browser gives
        /// Success false, otherwise the script is evaluated on the WPF dispatcher thread and the
        /// caller blocks until it ends.
        /// </summary>
        private static JavascriptResponse EvaluateScript(ChromiumWebBrowser browser, string script)
        {
            JavascriptResponse ret = new JavascriptResponse() { Success = false };

            if (browser == null)
            {
                LogHelper.Write(script + "browser == null");
                return ret;
            }
            LogHelper.Write(script + "beigin");
            // The WinForms control is driven through the WPF Application dispatcher, so this only
            // tests whether the caller is already on the WPF UI thread.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // .Result waits for the evaluation; a failed or cancelled task surfaces as an
                // AggregateException for the public wrappers to log.
                ret = browser.EvaluateScriptAsync(script, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // ret is captured by the lambda and set on the UI thread before the
                    // synchronous Invoke returns.
                    ret = browser.EvaluateScriptAsync(script, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                }));
            }
            // Logged only after a normal return, so a begin entry with no end entry marks a call
            // that threw.
            LogHelper.Write(script + "end");
            return ret;

        }
        #endregion

        #region extern public method
        /// <summary>
        /// A null HtmlChromiumBrowser throws when Chromium is read and the catch logs it; a null
        /// Chromium instead reaches EvaluateScript, which logs and runs nothing.
        /// </summary>
        public static void ClearQuestionContent(this HtmlChromiumBrowser browser)//清空题干画布
        {
            try
            {
                string script = "clearQueContent()";
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        //加载题干和题目内容
        public static void LoadQuestions(this HtmlChromiumBrowser browser, string json, string userData = "")
        {
            try
            {
                //进行对应的配置
                ClearQuestionContent(browser);
                // Built after the clear has run. Same escaping as
                // ChromiumBrowserFunc.LoadQuestions: backslashes are doubled first, then each
                // single quote gets a backslash, so o'k becomes o\'k and a null userData becomes
                // ''. json goes in raw and must already be valid JavaScript.
                string script = string.Format("loadQuestions({0},'{1}')", json, (userData ?? "").Replace("\\", "\\\\").Replace("'", "\\'"));
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        //加载答案
        public static void LoadAnswer(this HtmlChromiumBrowser browser, string json, bool isAnswering)
        {
            try
            {
                // Blank or null JSON is logged and dropped before any script is built.
                if (String.IsNullOrWhiteSpace(json))
                {
                    LogHelper.Write("LoadAnswer json isEmpty");
                    return;
                }
                // isAnswering adds the string 'Answering' as a second argument: {"a":1} gives
                // loadAnswer({"a":1},'Answering'), otherwise loadAnswer({"a":1}).
                string script = isAnswering
                    ? string.Format("loadAnswer({0},{1})", json, "'Answering'")
                    : string.Format("loadAnswer({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }


        //保存答案  返回：HtmlAllLayersParam
        public static String SaveAnswer(this HtmlChromiumBrowser browser)
        {
            try
            {
                // The one call here whose page result is returned.
                string script = "saveAnswer(0)";
                JavascriptResponse ret = EvaluateScript(browser.Chromium, script);
                // Success false from a null Chromium, a failed script or a caught exception all
                // lead to the null below.
                if (ret != null && ret.Success)
                {
                    // Re-serializes the .NET objects CefSharp built from the page's return value
                    // into a JSON string.
                    return JsonConvert.SerializeObject(ret.Result);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
            return null;
        }

        //添加学生笔迹图层
        public static void SetStudentLayer(this HtmlChromiumBrowser browser, IList<int> list)
        {
            try
            {
                // The layer name Answer must match the one EnableStudentLayer toggles. list.ToList
                // copies the numbers into a new List; a null list throws ArgumentNullException
                // here, which is logged, and no script runs.
                HtmlAppendLayerParam param = new HtmlAppendLayerParam
                {
                    Name = "Answer",
                    NoList = list.ToList()
                };
                string json = JsonConvert.SerializeObject(param);
                // appendLayer receives the whole object as a literal; SetTeacherLayer uses the
                // same page function with a different name.
                string script = string.Format("appendLayer({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        //是否显示学生字迹
        public static void EnableStudentLayer(this HtmlChromiumBrowser browser, bool enable)
        {
            try
            {
                // Targets the layer by the name Answer, the one SetStudentLayer appends;
                // enableLayer is shared with EnableTeacherLayer.
                HtmlEnableLayerParam param = new HtmlEnableLayerParam
                {
                    Enable = enable,
                    Name = "Answer"
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("enableLayer({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        //添加老师标注图层
        public static void SetTeacherLayer(this HtmlChromiumBrowser browser, IList<int> list)
        {
            try
            {
                // Same as SetStudentLayer for the Mark layer; an empty list still sends
                // appendLayer, with an empty number list.
                HtmlAppendLayerParam param = new HtmlAppendLayerParam
                {
                    Name = "Mark",
                    NoList = list.ToList()
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("appendLayer({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        //是否显示老师标注
        public static void EnableTeacherLayer(this HtmlChromiumBrowser browser, bool enable)
        {
            try
            {
                // Mark must match the name SetTeacherLayer appends, or the page is asked to toggle
                // a layer it was never given.
                HtmlEnableLayerParam param = new HtmlEnableLayerParam
                {
                    Enable = enable,
                    Name = "Mark"
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("enableLayer({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        //设置笔颜色
        public static void SetPenColor(this HtmlChromiumBrowser browser, int color)
        {
            try
            {
                // The color int is sent unchanged, with no range check.
                HtmlPenColor param = new HtmlPenColor
                {
                    Color = color
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("setPenColor({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        //设置笔大小
        public static void SetPenWidth(this HtmlChromiumBrowser browser, int width)
        {
            try
            {
                // Width is not validated before it is sent.
                HtmlPenWidth param = new HtmlPenWidth
                {
                    Width = width
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("setPenWidth({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        //设置手柄
        public static void SetHand(this HtmlChromiumBrowser browser, bool mode)
        {
            try
            {
                // The flag reaches setHandle wrapped in an HtmlHandleMode.
                HtmlHandleMode param = new HtmlHandleMode
                {
                    Mode = mode
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("setHandle({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        //设置笔模式
        public static void SetPenMode(this HtmlChromiumBrowser browser, String mode)
        {
            try
            {
                // mode is a free string; any value, null included, is serialized and sent without
                // checks.
                HtmlPenMode param = new HtmlPenMode
                {
                    Mode = mode
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("setPenMode({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        //设置老师端模式
        public static void SetModeTeacher(this HtmlChromiumBrowser browser)
        {
            try
            {
                // The mode value is always teacher; no call here sets another mode.
                HtmlMode param = new HtmlMode { Mode = "teacher" };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("setMode({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        //开启题干批注
        public static void EnableEdit(this HtmlChromiumBrowser browser, bool enable)
        {
            try
            {
                // Toggles stem annotation through enableEdit.
                HtmlEnableParam param = new HtmlEnableParam
                {
                    Enable = enable
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("enableEdit({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        //插入文件
        public static void InsertFile(this HtmlChromiumBrowser browser, string file, string type, String layername)
        {
            try
            {
                // Path, type and layer name are passed unchecked in one object to insertFile.
                HtmlFileResource param = new HtmlFileResource
                {
                    Path = file,
                    Type = type,
                    LayerName = layername
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("insertFile({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        ///设置题目总显示
        public static void ShowQuestionTitle(this HtmlChromiumBrowser browser, bool show)
        {
            try
            {
                // One-flag object sent through SetHidenOrShow.
                var param = new HtmlTitleVisibilityParam()
                {
                    Title = show,
                };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        ///设置题目解析显示
        public static void ShowQuestionAnswer(this HtmlChromiumBrowser browser, bool show)
        {
            try
            {
                // Answer and explanation always share the one show flag.
                var param = new HtmlAnswerVisibilityParam()
                {
                    Answer = show,
                    Explain = show
                };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        //老师端新增题目预览
        public static void ShowQuestionTeacherActivityAddQuestion(this HtmlChromiumBrowser browser)
        {
            try
            {
                // Role presets from here assign only the flags named and leave the others at the
                // class defaults; this one assigns Title only.
                var param = new HtmlQuestionVisibleParam
                {
                    Title = true,
                };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);

            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        //老师端查看注释预览
        public static void ShowQuestionTeacherWatchComment(this HtmlChromiumBrowser browser)
        {
            try
            {
                // Title, answer and explanation, without StudentAnswer.
                var param = new HtmlQuestionVisibleParam
                {
                    Title = true,
                    Answer = true,
                    Explain = true,
                };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        //老师端查看预览
        public static void ShowQuestionTeacherWatch(this HtmlChromiumBrowser browser)
        {
            try
            {
                // Same flags as ShowQuestionTeacherWatchComment, so the same JSON is sent.
                var param = new HtmlQuestionVisibleParam
                {
                    Answer = true,
                    Explain = true,
                    Title = true,
                };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        //老师点评预览
        public static void ShowQuestionTeacherMark(this HtmlChromiumBrowser browser)
        {
            try
            {
                // Adds StudentAnswer to the three teacher-watch flags.
                var param = new HtmlQuestionVisibleParam
                {
                    Title = true,
                    Answer = true,
                    Explain = true,
                    StudentAnswer = true
                };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);

            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        //老师预览学生
        public static void ShowQuestionTeacherWatchStudentAnswer(this HtmlChromiumBrowser browser, bool title, bool answer)
        {
            try
            {
                // Title and answer follow the arguments; explanation and student answer are always
                // on. Example: (true, false) sends Title true, Answer false, Explain true,
                // StudentAnswer true.
                var param = new HtmlQuestionVisibleParam
                {
                    Title = title,
                    Answer = answer,
                    Explain = true,
                    StudentAnswer = true
                };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        //学生预览题集
        public static void ShowQuestionStudentWatchQuestionCollection(this HtmlChromiumBrowser browser, bool isNotAnswer)
        {
            try
            {
                // Inverted flag: isNotAnswer true sends StudentAnswer false. The
                // ChromiumBrowserFunc method of the same name takes answered and copies it
                // directly, so the two expect opposite values for the same screen.
                var param = new HtmlQuestionVisibleParam
                {
                    Title = true,
                    StudentAnswer = !isNotAnswer
                };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        //学生做题目
        public static void ShowQuestionStudentAnswerQuestion(this HtmlChromiumBrowser browser)
        {
            try
            {
                // Only preset that assigns Select.
                var param = new HtmlQuestionVisibleParam
                {
                    Title = true,
                    Select = true
                };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        //学生看答案
        public static void ShowQuestionStudentWatchAnswer(this HtmlChromiumBrowser browser)
        {
            try
            {
                // Same four flags as ShowQuestionTeacherMark.
                var param = new HtmlQuestionVisibleParam
                {
                    Title = true,
                    Answer = true,
                    Explain = true,
                    StudentAnswer = true
                };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);

            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        //学生看点评
        public static void ShowQuestionStudentWatchMark(this HtmlChromiumBrowser browser)
        {
            try
            {
                // ShowQuestionStudentWatchAnswer without StudentAnswer.
                var param = new HtmlQuestionVisibleParam
                {
                    Title = true,
                    Answer = true,
                    Explain = true
                };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);

            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        ///设置题目只有题目内容显示
        public static void ShowQuestionStudentAnswer(this HtmlChromiumBrowser browser, bool show)
        {
            try
            {
                // Sends only StudentAnswer, through its own parameter type.
                var param = new HtmlStudentAnswerVisibilityParam()
                {
                    StudentAnswer = show,
                };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// 设置左右翻页按钮显示或隐藏
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public static void ShowHtmlTurnLeftRightButton(this HtmlChromiumBrowser browser, bool left, bool right)
        {
            // No try/catch here: SetHidenOrShow catches script failures, but a null browser or a
            // serialization error throws to the caller.
            HtmlScrollPageParam param = new HtmlScrollPageParam
            {
                FanyebtnLeft = left,
                FanyebtnRight = right
            };
            string json = JsonConvert.SerializeObject(param);
            browser.SetHidenOrShow(json);
        }

        /// <summary>
        /// Common exit for all visibility methods; json is spliced in unquoted, so null or empty
        /// json yields setHideenOrShow2() with no argument.
        /// </summary>
        public static void SetHidenOrShow(this HtmlChromiumBrowser browser, string json)
        {
            try
            {
                string script = string.Format("setHideenOrShow2({0})", json);
                EvaluateScript(browser.Chromium, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        #endregion
    }

    #region HtmlChromiumBrowser回调js类
    /// <summary>
    /// Per the region name, this is the object page script calls back into. Each method queues its
    /// event with BeginInvoke on the WPF dispatcher and returns at once, so the caller never waits
    /// for handlers, and an exception in a handler does not reach the caller.
    /// </summary>
    public class QuestionHtmlCallbackObjectForJs
    {
        public delegate void TurnLeftEventHandle(String msg);

        public event TurnLeftEventHandle TurnLeft;

        /// <summary>
        /// Previous question: raises TurnLeft with the page's message. The null check runs when the
        /// queued action executes on the UI thread, so it sees the subscribers present at that
        /// moment; with none, the message is dropped.
        /// </summary>
        public void lastQuestion(String msg)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (TurnLeft != null)
                {
                    TurnLeft(msg);
                }
            }));
        }

        public delegate void TurnRightEventHandle(String msg);

        public event TurnRightEventHandle TurnRight;

        /// <summary>
        /// Next question: same pattern as lastQuestion, raising TurnRight.
        /// </summary>
        public void nextQuestion(String msg)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (TurnRight != null)
                {
                    TurnRight(msg);
                }
            }));
        }

        public enum InsertFileType
        {
            Photo,
            SelectPic
        }

        /// <summary>
        /// Both picture delegates carry the layer name given by the page.
        /// </summary>
        public delegate void ChoosePictureEventHandler(String layername);

        public event ChoosePictureEventHandler ChoosePicture;

        public delegate void ChoosePhotoEventHandler(String layername);

        public event ChoosePhotoEventHandler ChoosePhoto;

        /// <summary>
        /// takePicture raises ChoosePhoto, not ChoosePicture; the layer name is passed through
        /// unchanged.
        /// </summary>
        public void takePicture(String layername)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ChoosePhoto != null)
                    ChoosePhoto(layername);
            }));
        }

        /// <summary>
        /// choosePicture raises ChoosePicture; like takePicture it queues the event and returns at
        /// once.
        /// </summary>
        public void choosePicture(String layername)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ChoosePicture != null)
                    ChoosePicture(layername);
            }));
        }
    }
    #endregion
}
