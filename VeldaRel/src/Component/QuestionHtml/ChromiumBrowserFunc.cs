/*
 * Drives a question page hosted in a WPF CefSharp browser by turning each C# request into a
 * JavaScript call and running it in the page. Most public extension methods wrap their arguments
 * in a small parameter object, serialize it with Json.NET and splice that JSON in as the literal
 * argument of a page function such as setPenColor or loadAnswer. Every script passes through the
 * private EvaluateScript, which runs it on the WPF dispatcher thread and waits for the reply. All
 * visibility presets funnel into SetHidenOrShow, so each change reaches the page as one
 * setHideenOrShow2 call. Each public method except ShowHtmlTurnLeftRightButton logs exceptions
 * instead of throwing.
 */
using CefSharp;
using CefSharp.Wpf;
using VeldaRel.Common.Const;
using VeldaRel.Log;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace VeldaRel.Component.QuestionHtml
{
    /// <summary>
    /// Extension methods for the WPF ChromiumWebBrowser. Apart from SaveAnswer, which hands back
    /// the page's saved data, they return nothing, so the log is the only place a failed page call
    /// shows up.
    /// </summary>
    public static class ChromiumBrowserFunc
    {
        //清空题干画布
        public static void ClearQuestionContent(this ChromiumWebBrowser browser)
        {
            // Empties the question canvas through the page's clearQueContent(). LoadQuestions
            // calls this before every load; with a null browser EvaluateScript only writes a log
            // line and no script runs.
            try
            {
                string script = "clearQueContent()";
                EvaluateScript(browser, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        /// <summary>
        /// Runs one script and blocks until CefSharp reports back, returning its
        /// JavascriptResponse. A null browser gets a fresh response with Success false rather than
        /// an exception, which is how SaveAnswer ends up returning null in that case. The script
        /// text is logged before and after, so the log records every page call in order.
        /// </summary>
        private static JavascriptResponse EvaluateScript(ChromiumWebBrowser browser, string script)
        {
            // Failure default: callers check Success, so the early return for a null browser reads
            // as a failed call, never as a null response.
            JavascriptResponse ret = new JavascriptResponse() { Success = false };

            if (browser == null)
            {
                LogHelper.Write(script + "browser == null");
                return ret;
            }
            LogHelper.Write(script + "beigin");
            // On the WPF UI thread the evaluation runs directly; from any other thread
            // Dispatcher.Invoke runs the same code on the UI thread and blocks the caller until it
            // finishes. Both paths pass SiteConst.HtmlTimeout, in seconds, to CefSharp as the
            // timeout.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // Reading .Result waits on the task and rethrows a failed or cancelled evaluation
                // as an AggregateException, which the public wrappers catch and log.
                ret = browser.EvaluateScriptAsync(script, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // ret is captured by the lambda; because Invoke is synchronous, the value
                    // assigned on the UI thread is in place by the time the method returns below.
                    ret = browser.EvaluateScriptAsync(script, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                }));
            }
            // Reached only when evaluation returned normally, so a begin entry without a matching
            // end entry in the log marks a call that threw.
            LogHelper.Write(script + "end");
            return ret;
        }
        /// <summary>
        /// 加载题干和题目内容
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="json"></param>
        /// <param name="userData">超级题时传入lessonID/examID</param>
        public static void LoadQuestions(this ChromiumWebBrowser browser, string json, string userData = "")
        {
            try
            {
                // json is inserted raw and must already be a valid JavaScript expression, normally
                // a JSON object or array; userData becomes a single-quoted string literal.
                // Backslashes are doubled before quotes are escaped, because the reverse order
                // would double the backslash just added for a quote and close the literal early:
                // a\b'c becomes a\\b\'c, and a null userData becomes ''.
                string script = string.Format("loadQuestions({0},'{1}')", json, (userData ?? "").Replace("\\", "\\\\").Replace("'", "\\'"));
                //进行对应的配置
                ClearQuestionContent(browser);
                // The clear is a separate blocking call that completes first, so the canvas is
                // already emptied when loadQuestions starts.
                EvaluateScript(browser, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// 加载答案
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="json"></param>
        /// <param name="isAnswering">true：不重新加载题干</param>
        public static void LoadAnswer(this ChromiumWebBrowser browser, string json, bool isAnswering)
        {
            try
            {
                // Null, empty or whitespace-only JSON is logged and skipped, so loadAnswer is
                // never called without an argument.
                if (String.IsNullOrWhiteSpace(json))
                {
                    LogHelper.Write("LoadAnswer json isEmpty");
                    return;
                }
                // While answering, the literal string 'Answering' is passed as a second argument;
                // per the doc comment the page then does not reload the stem. Example: json
                // {"a":1} gives loadAnswer({"a":1},'Answering') when isAnswering is true and
                // loadAnswer({"a":1}) when false.
                string script = isAnswering 
                    ? string.Format("loadAnswer({0},{1})", json, "'Answering'") 
                    : string.Format("loadAnswer({0})", json);
                EvaluateScript(browser, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }



        /// <summary>
        /// 保存答案 返回：HtmlAllLayersParam
        /// </summary>
        /// <param name="browser"></param>
        /// <returns></returns>
        public static String SaveAnswer(this ChromiumWebBrowser browser)
        {
            try
            {
                // The only page call in this class whose return value is used.
                string script = "saveAnswer(0)";
                JavascriptResponse ret = EvaluateScript(browser, script);
                // A null browser, a failed script or any exception all end in the null returned
                // below, so callers must check for null before using the result.
                if (ret != null && ret.Success)
                {
                    // JavascriptResponse.Result holds the page's return value already converted to
                    // .NET objects; Json.NET serializes it back into a JSON string, an
                    // HtmlAllLayersParam per the doc comment.
                    return JsonConvert.SerializeObject(ret.Result);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
            return null;
        }

        /// <summary>
        /// 设置笔颜色
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="color"></param>
        public static void SetPenColor(this ChromiumWebBrowser browser, int color)
        {
            try
            {
                // The color int is passed through unchanged; no range check or conversion happens
                // on this side.
                HtmlPenColor param = new HtmlPenColor
                {
                    Color = color
                };
                string json = JsonConvert.SerializeObject(param);
                // The JSON is spliced in unquoted, so setPenColor receives an object literal, not
                // a string.
                string script = string.Format("setPenColor({0})", json);
                EvaluateScript(browser, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }


        /// <summary>
        /// 设置笔大小
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="width"></param>
        public static void SetPenWidth(this ChromiumWebBrowser browser, int width)
        {
            try
            {
                // Width is not validated; zero or negative values reach setPenWidth as given.
                HtmlPenWidth param = new HtmlPenWidth
                {
                    Width = width
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("setPenWidth({0})", json);
                EvaluateScript(browser, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// 设置手柄
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="mode">true:可操作</param>
        public static void SetHand(this ChromiumWebBrowser browser, bool mode)
        {
            try
            {
                // Per the doc comment true makes the content operable; the flag reaches the page's
                // setHandle wrapped in an HtmlHandleMode.
                HtmlHandleMode param = new HtmlHandleMode
                {
                    Mode = mode
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("setHandle({0})", json);
                EvaluateScript(browser, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// 设置笔模式
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="mode">1.pen,2.note,3.erase,4触摸 5.真实笔模式</param>
        public static void SetPenMode(this ChromiumWebBrowser browser, String mode)
        {
            try
            {
                // mode is a free string: the doc comment lists codes 1 to 5, but nothing here
                // checks it, so any value, null included, is serialized and sent.
                HtmlPenMode param = new HtmlPenMode
                {
                    Mode = mode
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("setPenMode({0})", json);
                EvaluateScript(browser, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// 设置当前模式为老师端
        /// </summary>
        /// <param name="browser"></param>
        public static void SetModeTeacher(this ChromiumWebBrowser browser)
        {
            try
            {
                // The mode value is fixed to teacher; this class offers no call that sets any
                // other mode.
                HtmlMode param = new HtmlMode { Mode = "teacher" };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("setMode({0})", json);
                EvaluateScript(browser, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// 开启题干批注
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="enable"></param>
        public static void EnableEdit(this ChromiumWebBrowser browser, bool enable)
        {
            try
            {
                // Turns annotation on the question stem on or off through the page's enableEdit.
                HtmlEnableParam param = new HtmlEnableParam
                {
                    Enable = enable
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("enableEdit({0})", json);
                EvaluateScript(browser, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// 插入文件
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="file"></param>
        /// <param name="type"></param>
        public static void InsertFile(this ChromiumWebBrowser browser, String file, String type, String layername)
        {
            try
            {
                // Path, type and target layer are bundled into one object for insertFile; none of
                // them is checked here.
                HtmlFileResource param = new HtmlFileResource
                {
                    Path = file,
                    Type = type,
                    LayerName = layername
                };
                string json = JsonConvert.SerializeObject(param);
                string script = string.Format("insertFile({0})", json);
                EvaluateScript(browser, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// 设置题目总显示
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="show"></param>
        public static void ShowQuestionTitle(this ChromiumWebBrowser browser, bool show)
        {
            try
            {
                // A one-flag object; like every visibility method it reaches the page through
                // SetHidenOrShow.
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

        /// <summary>
        /// 设置题目解析显示
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="show"></param>
        public static void ShowQuestionAnswer(this ChromiumWebBrowser browser, bool show)
        {
            try
            {
                // Answer and explanation share the one show flag, so this call can never show one
                // without the other.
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

        #region 老师端新增题目预览
        /// <summary>
        /// 老师端新增题目预览
        /// </summary>
        /// <param name="browser"></param>
        public static void ShowQuestionTeacherActivityAddQuestion(this ChromiumWebBrowser browser)
        {
            try
            {
                // Each role preset from here on fills an HtmlQuestionVisibleParam with a fixed set
                // of flags; only the flags named are assigned, the rest keep the class defaults.
                // This one assigns Title only.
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

        /// <summary>
        /// 老师端查看注释预览
        /// </summary>
        /// <param name="browser"></param>
        public static void ShowQuestionTeacherWatchComment(this ChromiumWebBrowser browser)
        {
            try
            {
                // Title, answer and explanation; leaving StudentAnswer unassigned is what
                // separates it from ShowQuestionTeacherMark.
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

        /// <summary>
        /// 老师端查看预览
        /// </summary>
        /// <param name="browser"></param>
        public static void ShowQuestionTeacherWatch(this ChromiumWebBrowser browser)
        {
            try
            {
                // Same three flags as ShowQuestionTeacherWatchComment; Json.NET orders members by
                // the class, not by this initializer, so the JSON sent is the same.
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

        /// <summary>
        /// 老师点评预览
        /// </summary>
        /// <param name="browser"></param>
        public static void ShowQuestionTeacherMark(this ChromiumWebBrowser browser)
        {
            try
            {
                // ShowQuestionTeacherWatch's three flags plus StudentAnswer.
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

        /// <summary>
        /// 老师预览学生
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="title"></param>
        /// <param name="answer"></param>
        public static void ShowQuestionTeacherWatchStudentAnswer(this ChromiumWebBrowser browser, bool title, bool answer)
        {
            try
            {
                // Title and answer follow the arguments while explanation and student answer are
                // always on. Example: (false, true) sends Title false, Answer true, Explain true,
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

        /// <summary>
        /// 学生预览题集
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="answered"></param>
        public static void ShowQuestionStudentWatchQuestionCollection(this ChromiumWebBrowser browser, bool answered)
        {
            try
            {
                // answered is copied straight into StudentAnswer; the method of the same name in
                // HtmlChromiumBrowserFunc takes the inverse flag, isNotAnswer, so a caller
                // switching between the two must negate it.
                var param = new HtmlQuestionVisibleParam
                {
                    Title = true,
                    StudentAnswer = answered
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
        /// 学生做题目
        /// </summary>
        /// <param name="browser"></param>
        public static void ShowQuestionStudentAnswerQuestion(this ChromiumWebBrowser browser)
        {
            try
            {
                // Of all the presets, only this one assigns Select.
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

        /// <summary>
        /// 学生看答案
        /// </summary>
        /// <param name="browser"></param>
        public static void ShowQuestionStudentWatchAnswer(this ChromiumWebBrowser browser)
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

        /// <summary>
        /// 学生看点评
        /// </summary>
        /// <param name="browser"></param>
        public static void ShowQuestionStudentWatchMark(this ChromiumWebBrowser browser)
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
        #endregion

        /// <summary>
        /// 设置题目只有题目内容显示
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="show"></param>
        public static void ShowQuestionStudentAnswer(this ChromiumWebBrowser browser, bool show)
        {
            try
            {
                // Sends only the StudentAnswer flag, using its own parameter type rather than
                // HtmlQuestionVisibleParam.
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
        public static void ShowHtmlTurnLeftRightButton(this ChromiumWebBrowser browser, bool left, bool right)
        {
            // No try/catch of its own: script failures are still caught inside SetHidenOrShow, but
            // an exception while building or serializing the parameter goes to the caller.
            HtmlScrollPageParam param = new HtmlScrollPageParam
            {
                FanyebtnLeft = left,
                FanyebtnRight = right
            };
            string json = JsonConvert.SerializeObject(param);
            browser.SetHidenOrShow(json);
        }

        /// <summary>
        /// Common exit for all visibility methods: wraps a prepared JSON object in
        /// setHideenOrShow2(...). The text goes in unquoted, so a null or empty json yields
        /// setHideenOrShow2() with no argument.
        /// </summary>
        public static void SetHidenOrShow(this ChromiumWebBrowser browser, string json)
        {
            try
            {
                string script = string.Format("setHideenOrShow2({0})", json);
                EvaluateScript(browser, script);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
    }
}
