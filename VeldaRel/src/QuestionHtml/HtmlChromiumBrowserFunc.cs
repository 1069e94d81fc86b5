/*
 * Extension methods that drive the question page in an HtmlChromiumBrowser by building JavaScript
 * call strings and evaluating them through CefSharp. Most methods serialize a small parameter
 * object with Json.NET and wrap it as the argument of a page function. They then run the script on
 * the WPF UI thread via Dispatcher.Invoke and wait on its Result, with SiteConst.HtmlTimeout
 * seconds as the script timeout. All visibility helpers funnel into SetHidenOrShow, and
 * LoadQuestions clears the page first. Exceptions are logged and swallowed in almost every method;
 * only SaveAnswer returns data, as a JSON string or null.
 */
using CefSharp;
using VeldaRel.Common;
using VeldaRel.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VeldaRel.QuestionHtml
{
    public static class HtmlChromiumBrowserFunc
    {
        /// <summary>
        /// Escapes text for a single-quoted JavaScript string literal. Backslashes are doubled
        /// first so the backslashes added before quotes are not doubled again: a'b\c becomes a'b\\c
        /// and then a\'b\\c. If quotes were escaped first, a\'b would turn into a\\'b and the quote
        /// would end the literal.
        /// </summary>
        static string EncodeParam(string param)
        {
            return  param.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }

        public static void ClearQuestionContent(this HtmlChromiumBrowser browser)
        {
            try
            {
                string jsonString = "clearQueContent()";
                // Dispatcher.Invoke runs the lambda on the UI thread and returns only after it
                // finishes, so the caller knows the clear has completed or timed out before it
                // continues.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.Write(jsonString +"beigin");
                    // When Chromium is null the null-conditional yields null and no script runs;
                    // otherwise Result waits for the evaluation. The response is not inspected.
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write(jsonString + "end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// A null userData is treated like the default empty string before escaping.
        /// </summary>
        public static void LoadQuestions(this HtmlChromiumBrowser browser, string json, string userData="")
        {
            try
            {
                // Clearing first means loadQuestions always starts from an empty page; because
                // ClearQuestionContent waits for its script, the two calls cannot overlap.
                browser.ClearQuestionContent();
                // json is inserted raw and must already be a valid JavaScript expression, such as
                // a JSON object or array; only userData is escaped and single-quoted. Example:
                // json [1] and userData O'Neil give loadQuestions([1],'O\'Neil').
                string jsonString = $"loadQuestions({json},'{EncodeParam(userData ?? "")}')";
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                   

                    LogHelper.Write(jsonString);
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("loadQuestions end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        public static void LoadAnswer(this HtmlChromiumBrowser browser, string json, bool isAnswering)
        {
            try
            {
                // A null, empty or whitespace-only json returns before any script runs, so the
                // page keeps whatever answer it already shows.
                if (string.IsNullOrWhiteSpace(json))
                {
                    LogHelper.Write("LoadAnswer json isEmpty");
                    return;
                }
                // With isAnswering true the call gains a second argument, as in
                // loadAnswer({...},'Answering'); otherwise only json is passed. json is inserted
                // without escaping.
                string jsonString = isAnswering?$"loadAnswer({json},{"'Answering'"})":$"loadAnswer({json})";
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                 

                    LogHelper.Write(jsonString);
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("loadAnswer end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Unlike the other methods this one does not go through the Dispatcher, so the evaluation
        /// is started on the caller's thread and Result blocks that thread.
        /// </summary>
        public static string SaveAnswer(this HtmlChromiumBrowser browser)
        {
            try
            {
                var jsonString = $@"saveAnswer(0)";
                LogHelper.Write(jsonString);
                // If Chromium is null, task is null and reading task.Result throws; the catch logs
                // it and the method returns null.
                var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout));
                var eval = task.Result;
                LogHelper.Write("SaveAnswer end");
                // On success, the value CefSharp converted from the script's return is serialized
                // back to a JSON string. An unsuccessful evaluation or any exception ends in null,
                // so callers must check for null.
                if (eval.Success)
                {
                    var answerInfo = JsonConvert.SerializeObject(eval.Result);
                    return answerInfo;
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
            return null;
        }

        public static void SetStudentLayer(this HtmlChromiumBrowser browser, IList<int> list)
        {
            try
            {
                // The student layer is named Answer and takes the given numbers as NoList. A null
                // list makes ToList throw inside the try, so nothing is sent and the exception is
                // logged.
                HtmlAppendLayerParam param=new HtmlAppendLayerParam() { Name = "Answer", NoList = list.ToList() };
                string json= JsonConvert.SerializeObject(param);

                // appendLayer receives the serialized object, for example
                // {"Name":"Answer","NoList":[1,2]} when the property names serialize unchanged.
                string jsonString= $"appendLayer({json})";

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.Write(jsonString);
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("appendLayer end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Toggles the layer named Answer that SetStudentLayer appends. This method logs the script
        /// after evaluating it, not before.
        /// </summary>
        public static void EnableStudentLayer(this HtmlChromiumBrowser browser, bool enable)
        {
            try
            {
               
                HtmlEnableLayerParam param = new HtmlEnableLayerParam() { Name = "Answer", Enable = enable };
                string json = JsonConvert.SerializeObject(param);

                string jsonString = $"enableLayer({json})";

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write(jsonString);
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }


        /// <summary>
        /// Same as SetStudentLayer but for the layer named Mark, so the two layers go through the
        /// same appendLayer call and differ only by Name.
        /// </summary>
        public static void SetTeacherLayer(this HtmlChromiumBrowser browser, IList<int> list)
        {
            try
            {
                HtmlAppendLayerParam param = new HtmlAppendLayerParam() { Name = "Mark", NoList = list.ToList() };
                string json = JsonConvert.SerializeObject(param);

                string jsonString = $"appendLayer({json})";

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.Write(jsonString);
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("appendLayer end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Counterpart of EnableStudentLayer for the Mark layer, with the usual log before and
        /// after the script.
        /// </summary>
        public static void EnableTeacherLayer(this HtmlChromiumBrowser browser, bool enable)
        {
            try
            {

                HtmlEnableLayerParam param = new HtmlEnableLayerParam() { Name = "Mark", Enable = enable };
                string json = JsonConvert.SerializeObject(param);

                string jsonString = $"enableLayer({json})";

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.Write(jsonString);
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("enableLayer end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// The int is sent unchanged inside HtmlPenColor; no conversion or range check happens
        /// here.
        /// </summary>
        public static void SetPenColor(this HtmlChromiumBrowser browser,int color)
        {
            try
            {
                HtmlPenColor param = new HtmlPenColor() { Color = color };
                string json = JsonConvert.SerializeObject(param);

                string jsonString = $"setPenColor({json})";

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.Write(jsonString);
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("setPenColor end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// The width is passed through as given, so zero or negative values reach the page
        /// unchanged.
        /// </summary>
        public static void SetPenWidth(this HtmlChromiumBrowser browser, int width)
        {
            try
            {
                HtmlPenWidth param = new HtmlPenWidth() { Width = width };
                string json = JsonConvert.SerializeObject(param);

                string jsonString = $"setPenWidth({json})";

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.Write(jsonString);
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("setPenWidth end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// The bool goes into HtmlHandleMode.Mode, and the page function called is setHandle.
        /// </summary>
        public static void SetHand(this HtmlChromiumBrowser browser, bool mode)
        {
            try
            {
                HtmlHandleMode param = new HtmlHandleMode() { Mode = mode };
                string json = JsonConvert.SerializeObject(param);

                string jsonString = $"setHandle({json})";

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.Write(jsonString);
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("setHandle end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// The mode string is embedded through Json.NET, which escapes any quotes in it, so
        /// EncodeParam is not needed here.
        /// </summary>
        public static void SetPenMode(this HtmlChromiumBrowser browser, string mode)
        {
            try
            {
                HtmlPenMode param = new HtmlPenMode() { Mode = mode };
                string json = JsonConvert.SerializeObject(param);

                string jsonString = $"setPenMode({json})";

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.Write(jsonString);
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("setPenMode end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Always sends the fixed mode "teacher"; this method takes no parameter for other modes.
        /// </summary>
        public static void SetModeTeacher(this HtmlChromiumBrowser browser)
        {
            try
            {
                HtmlMode param = new HtmlMode() { Mode = "teacher"};
                string json = JsonConvert.SerializeObject(param);

                string jsonString = $"setMode({json})";

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.Write(jsonString);
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("setMode end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        
        /// <summary>
        /// The flag is wrapped in HtmlEnableParam and sent to the page's enableEdit function.
        /// </summary>
        public static void EnableEdit(this HtmlChromiumBrowser browser, bool enable)
        {
            try
            {
                HtmlEnableParam param = new HtmlEnableParam() { Enable = enable };
                string json = JsonConvert.SerializeObject(param);

                string jsonString = $"enableEdit({json})";

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.Write(jsonString);
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("enableEdit end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// The path, type and layer name all pass through Json.NET, so backslashes in a Windows
        /// path are escaped correctly inside the script text.
        /// </summary>
        public static void InsertFile(this HtmlChromiumBrowser browser,string file, string type, string layername)
        {
            try
            {
                HtmlFileResource param = new HtmlFileResource() { Path = file, Type=type, LayerName=layername };
                string json = JsonConvert.SerializeObject(param);

                string jsonString = $"insertFile({json})";

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.Write(jsonString);
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("insertFile end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// The visibility helpers only build a flag object and pass its JSON to SetHidenOrShow,
        /// which evaluates the script inside its own try; the outer try here mainly covers
        /// serialization.
        /// </summary>
        public static void ShowQuestionTitle(this HtmlChromiumBrowser browser, bool show)
        {
            try
            {
                HtmlTitleVisibilityParam param = new HtmlTitleVisibilityParam() { Title = show};
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// One argument drives both Answer and Explain, so the answer and explanation are always
        /// shown or hidden together.
        /// </summary>
        public static void ShowQuestionAnswer(this HtmlChromiumBrowser browser, bool show)
        {
            try
            {
                HtmlAnswerVisibilityParam param = new HtmlAnswerVisibilityParam() { Answer= show, Explain= show };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Sets only Title on HtmlQuestionVisibleParam.
        /// </summary>
        public static void ShowQuestionTeacherActivityAddQuestion(this HtmlChromiumBrowser browser)
        {
            try
            {
                HtmlQuestionVisibleParam param = new HtmlQuestionVisibleParam() { Title=true};
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Sends the same three flags as ShowQuestionTeacherWatch: Title, Answer and Explain.
        /// </summary>
        public static void ShowQuestionTeacherWatchComment(this HtmlChromiumBrowser browser)
        {
            try
            {
                HtmlQuestionVisibleParam param = new HtmlQuestionVisibleParam() { Answer=true, Explain=true, Title=true};
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        public static void ShowQuestionTeacherWatch(this HtmlChromiumBrowser browser)
        {
            try
            {
                HtmlQuestionVisibleParam param = new HtmlQuestionVisibleParam() { Answer = true, Explain = true, Title = true};
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Adds StudentAnswer to the title, answer and explanation flags.
        /// </summary>
        public static void ShowQuestionTeacherMark(this HtmlChromiumBrowser browser)
        {
            try
            {
                HtmlQuestionVisibleParam param = new HtmlQuestionVisibleParam() { Title = true, Answer= true, Explain= true, StudentAnswer=true};
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Title and Answer follow the arguments, while Explain and StudentAnswer are always true.
        /// </summary>
        public static void ShowQuestionTeacherWatchStudentAnswer(this HtmlChromiumBrowser browser,bool title, bool answer)
        {
            try
            {
                HtmlQuestionVisibleParam param = new HtmlQuestionVisibleParam() { Title = title, Answer = answer, Explain = true, StudentAnswer = true };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// StudentAnswer is the inverse of isNotAnswer: passing true sends StudentAnswer false,
        /// passing false sends true. Title is always set.
        /// </summary>
        public static void ShowQuestionStudentWatchQuestionCollection(this HtmlChromiumBrowser browser,bool isNotAnswer)
        {
            try
            {
                HtmlQuestionVisibleParam param = new HtmlQuestionVisibleParam() { Title = true, StudentAnswer = !isNotAnswer };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Sets Title and Select only, leaving the answer-related flags unset.
        /// </summary>
        public static void ShowQuestionStudentAnswerQuestion(this HtmlChromiumBrowser browser)
        {
            try
            {
                HtmlQuestionVisibleParam param = new HtmlQuestionVisibleParam() { Title = true, Select=true};
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Sends the same four flags as ShowQuestionTeacherMark.
        /// </summary>
        public static void ShowQuestionStudentWatchAnswer(this HtmlChromiumBrowser browser)
        {
            try
            {
                HtmlQuestionVisibleParam param = new HtmlQuestionVisibleParam() { Title = true, Answer = true, Explain = true, StudentAnswer = true };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json); 
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Shows title, answer and explanation but does not set StudentAnswer.
        /// </summary>
        public static void ShowQuestionStudentWatchMark(this HtmlChromiumBrowser browser)
        {
            try
            {
                HtmlQuestionVisibleParam param = new HtmlQuestionVisibleParam() { Title = true, Answer = true, Explain = true };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Sends a single StudentAnswer flag through its own parameter type rather than
        /// HtmlQuestionVisibleParam.
        /// </summary>
        public static void ShowQuestionStudentAnswer(this HtmlChromiumBrowser browser, bool show)
        {
            try
            {
                HtmlStudentAnswerVisibilityParam param = new HtmlStudentAnswerVisibilityParam() { StudentAnswer = show };
                string json = JsonConvert.SerializeObject(param);
                browser.SetHidenOrShow(json);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// This method has no try of its own, so a serialization exception reaches the caller;
        /// errors from the script are still caught inside SetHidenOrShow.
        /// </summary>
        public static void ShowHtmlTurnLeftRightButton(this HtmlChromiumBrowser browser, bool left, bool right)
        {
            HtmlScrollPageParam param = new HtmlScrollPageParam() {FanyebtnLeft= left, FanyebtnRight=right };
            string json= JsonConvert.SerializeObject(param);
            browser.SetHidenOrShow(json);
        }

        /// <summary>
        /// Shared end point for every visibility helper. json must be a serialized object and is
        /// inserted raw as the argument of setHideenOrShow2.
        /// </summary>
        public static void SetHidenOrShow(this HtmlChromiumBrowser browser,string json)
        {
            try
            {
                string jsonString = $"setHideenOrShow2({json})";
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LogHelper.Write(jsonString);
                    // Like the other methods, Result waits on the UI thread until the script
                    // finishes or the timeout passes, and the result is discarded.
                    var task = browser.Chromium?.EvaluateScriptAsync(jsonString, TimeSpan.FromSeconds(SiteConst.HtmlTimeout)).Result;
                    LogHelper.Write("setHideenOrShow2 end");
                }));
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
    }
}
