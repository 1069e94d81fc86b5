/*
 * A WPF control in which a teacher marks students' answers to one question inside an embedded
 * Chromium page, or views and edits the explain answer kept under id 0. Config with a student list
 * drives loading through list selection; the single-argument Config loads the explain answer
 * directly. Until the page reports its frame load end, the Load methods only store the question
 * and answer package in fields, and Chromium_FrameLoadEnd replays them on the dispatcher. Leaving
 * a student by selection, page turn or go back first runs SaveMarking, which reads the page's
 * answer JSON and stores it only if it belongs to that id and is marked. Photos and picked files
 * become image resources of the current package and are inserted into the page.
 */
using CefSharp;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Common;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Const;
using VeldaRel.Common.Win32;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.Log;
using VeldaRel.Views.Common.Notice;
using VeldaRel.ViewModel.Answer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using VeldaRel.Common.Other;

namespace VeldaRel.Views.Common.ClassTest.Teacher
{
    /// <summary>
    /// TeacherActivityMarkControl.xaml 的交互逻辑
    /// </summary>
    public partial class TeacherActivityMarkControl : UserControl
    {
        /// <summary>
        /// Supplies the question guid and the answer packages keyed by student id, and records
        /// saved and commented answers.
        /// </summary>
        private DradarelQuestionSubActivity _questionSubActivity;
        private IList<AnswerStudent> _studentList;
        /// <summary>
        /// When true, every id lookup uses 0 instead of a student's Id, and the student list is
        /// hidden.
        /// </summary>
        private bool _isExplain = false;

        /// <summary>
        /// Position in _studentList of the student whose answer is on the page; saves read it
        /// before it moves, so it still names the previous student when the selection changes.
        /// </summary>
        private int _index;
        private AnswerStudent _student;
        private DradarelQuestion _dradarelQuestion;
        /// <summary>
        /// Last package handed to LoadAnswerPackageByBrowser, possibly null, kept so the frame-load
        /// callback can push it to the page.
        /// </summary>
        private DradarelAnswerPackage _answerPackage;
        /// <summary>
        /// Package created for id 0 when QuestionAnswer has none; reused so image inserts and the
        /// later save share one package.
        /// </summary>
        private DradarelAnswerPackage _tempPackage;
        /// <summary>
        /// Set only at the end of the frame-load callback; while false, every browser call is
        /// skipped and only fields are updated.
        /// </summary>
        private bool _loadedBrowser;

        public TeacherActivityMarkControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false without changing anything for a null activity, a null or empty list or a
        /// negative index; otherwise loading happens through the SelectionChanged raised by setting
        /// SelectedIndex.
        /// </summary>
        public bool Config(DradarelQuestionSubActivity questionSubActivity, IList<AnswerStudent> list, int index)
        {
            if (questionSubActivity == null || list == null || list.Count == 0 || index < 0)
            {
                return false;
            }

            _isExplain = false;

            StudentListBorder.Visibility = Visibility.Visible;

            TeacherActivityMarkBarStateManager ss = TeacherActivityMarkBarStateManager.Instance();
            BrowserBarControl.SetStateManaager(ss, Chromium);

            this.ShowQuestionCheckBox.IsChecked = ss.ShowTitle;
            this.ShowAnswerCheckBox.IsChecked = ss.ShowAnswer;

            // Runs before the list is bound: a page not yet loaded gets its address, while a
            // loaded page only gets its teacher mark and title state refreshed.
            this.ConfigChromium();

            _questionSubActivity = questionSubActivity;
            _studentList = list;

            // Clearing the source first lets the index set below raise SelectionChanged even when
            // it equals the old index; the interim -1 selection is ignored by the handler.
            StudentListBox.ItemsSource = null;
            StudentListBox.ItemsSource = _studentList;

            this.StudentListBox.SelectedIndex = index;

            return true;
        }
        /// <summary>
        /// Explain mode: no list and id 0 throughout, with the loading popup shown until the
        /// question or answer reaches a loaded page.
        /// </summary>
        public bool Config(DradarelQuestionSubActivity questionSubActivity)
        {
            if (questionSubActivity == null)
            {
                return false;
            }

            _isExplain = true;

            StudentListBorder.Visibility = Visibility.Collapsed;

            BrowserBarControl.Visibility = Visibility.Visible;

            this.ShowLoadingWaiting(true);

            TeacherActivityMarkBarStateManager ss = TeacherActivityMarkBarStateManager.Instance();
            BrowserBarControl.SetStateManaager(ss, Chromium);

            this.ShowQuestionCheckBox.IsChecked = ss.ShowTitle;
            this.ShowAnswerCheckBox.IsChecked = ss.ShowAnswer;

            _answerPackage = null;
            _tempPackage = null;
            _questionSubActivity = questionSubActivity;
            // With no items, ShowTurnLeftRightButton(0, ...) gets count 0, so left is 0 > 0 false
            // and right is 0 < -1 false: both page buttons hide.
            this.StudentListBox.ItemsSource = null;

            this.ConfigChromium();

            this.ShowTurnLeftRightButton(0, _loadedBrowser);

            string questionGuid = _questionSubActivity.QuestionGuid();
            DradarelQuestionManager questionManager = App.LocalDradarelCourseManager().QuestionLibrary();
            DradarelQuestion q = questionManager.Find(questionGuid);
            if (q != null)
            {
                this.LoadQuestionByBrowser(q, _loadedBrowser);
            }

            // May be null; the null is still stored so a later frame load shows no answer.
            DradarelAnswerPackage answerPackage = _questionSubActivity.QuestionAnswer(0);

            this.LoadAnswerPackageByBrowser(answerPackage, _loadedBrowser);
            this.SetWriteLayer(_dradarelQuestion, _loadedBrowser);

            return true;
        }

        /// <summary>
        /// Sets the page address only on first use; a loaded page is reused and just switched to
        /// teacher marking with the saved title setting.
        /// </summary>
        private void ConfigChromium()
        {
            if (!_loadedBrowser)
            {
                Chromium.Address = SitePathConst.QuestionHtml;
            }
            else
            {
                HtmlChromiumBrowserFunc.ShowQuestionTeacherMark(Chromium);
                TeacherActivityMarkBarStateManager ss = TeacherActivityMarkBarStateManager.Instance();
                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, ss.ShowTitle);
            }
        }
        private DradarelAnswerPackage GetAnswerPackageByStudentId(int id)
        {
            DradarelAnswerPackage answerPackage = _questionSubActivity.QuestionAnswer(id);
            // Id 0 is the explain answer and is the only id for which a missing package is created
            // and registered. It is kept in _tempPackage, so later inserts and the save share it.
            // Any other id returns whatever QuestionAnswer gives.
            if (answerPackage == null && id == 0)
            {
                if (_tempPackage == null)
                {
                    _tempPackage = App.UserAnswerPackageManager().CreateItem(null);
                    App.UserAnswerPackageManager().Append(_tempPackage);
                }
                answerPackage = _tempPackage;
            }
            return answerPackage;
        }

        /// <summary>
        /// _index is updated before loading, so the next save targets this student.
        /// </summary>
        private void LoadAnswerStudentByIndex(int index)
        {
            _index = index;
            ShowTurnLeftRightButton(index, _loadedBrowser);
            AnswerStudent student = _studentList[index];
            LoadAnswerStudent(student);
        }
        private void LoadAnswerStudent(AnswerStudent student)
        {
            this.NameTextBlock.Text = student.Name;
            _student = student;

            string questionGuid = _questionSubActivity.QuestionGuid();
            DradarelQuestionManager questionManager = App.LocalDradarelCourseManager().QuestionLibrary();
            DradarelQuestion q = questionManager.Find(questionGuid);
            if (q != null)
            {
                this.LoadQuestionByBrowser(q, _loadedBrowser);
            }

            this.LoadAnswerPackage(student);
        }

        /// <summary>
        /// Reads with QuestionAnswer, not GetAnswerPackageByStudentId, so loading never creates a
        /// package and the result may be null.
        /// </summary>
        private void LoadAnswerPackage(AnswerStudent student)
        {
            this.ShowLoadingWaiting(false);

            int id = _isExplain ? 0 : student.Id;
            DradarelAnswerPackage answerPackage = _questionSubActivity.QuestionAnswer(id);

            this.LoadAnswerPackageByBrowser(answerPackage, _loadedBrowser);
            this.SetWriteLayer(_dradarelQuestion, _loadedBrowser);
        }

        /// <summary>
        /// The previous student is saved before LoadAnswerStudentByIndex moves _index; an unloaded
        /// page has nothing to save.
        /// </summary>
        private void StudentListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = ((ListBox)sender).SelectedIndex;
            if (index == -1)
                return;

            if (_loadedBrowser)
            {
                this.SaveMarking(_index);
            }

            LoadAnswerStudentByIndex(index);
        }

        private void OnGoback(object sender, RoutedEventArgs e)
        {
            this.SaveMarking(_index);

            this.Goback();
        }
        /// <summary>
        /// _studentList is the list object passed to Config, so Clear empties the caller's list as
        /// well.
        /// </summary>
        private void Goback()
        {
            _studentList?.Clear();
            this.OnComplete();
        }

        public event CompleteEventHandle Complete;

        /// <summary>
        /// The browser is disposed before Complete fires, so this control cannot show a page
        /// afterwards.
        /// </summary>
        protected virtual void OnComplete()
        {
            this.Chromium.Dispose();
            Complete?.Invoke();
        }

        /// <summary>
        /// The question is stored even when the page is not ready or it is null, so the frame-load
        /// callback can replay it.
        /// </summary>
        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion,bool loadedBrowser)
        {
            _dradarelQuestion = dradarelQuestion;

            if (!loadedBrowser)
                return;

            if (dradarelQuestion == null)
            {
                return;
            }

            this.ShowLoadingWaiting(false);

            // The answer is shown only when the question allows it and the checkbox is ticked.
            bool showAnswer = _dradarelQuestion.IsShowCorrectAnswer() && ShowAnswerCheckBox.IsChecked == true;
            HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);

            // This id is passed to the page as text and comes back as UserData; GetAnswerJson
            // compares them to tie saved JSON to one student.
            int id = _isExplain ? 0 : _studentList[_index].Id;
            string json = dradarelQuestion.GetRenderJson();

            HtmlChromiumBrowserFunc.LoadQuestions(Chromium, json, id.ToString());

            BrowserBarControl.Reset();
        }
        /// <summary>
        /// Marks which sub-questions get a teacher writing layer: every one in explain mode,
        /// otherwise only Subjective, Survey and Listen. Example: sub-questions 1 objective, 2
        /// subjective, 3 listen give [2, 3] when marking and [1, 2, 3] in explain mode.
        /// </summary>
        private void SetWriteLayer(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            if (!loadedBrowser )
                return ;
            if (dradarelQuestion == null)
            {
                return;
            }

            int count = dradarelQuestion.GetSubQuestionCount();
            List<int> nos = new List<int>();
            for (int i = 0; i < count; ++i)
            {
                var subQuestionInfo = dradarelQuestion.GetSubQuestionInfo(i);

                if (_isExplain)
                {
                    nos.Add(subQuestionInfo.no);
                }
                else
                {
                    if (subQuestionInfo.type == Business.Enum.QuestionType.Subjective
                        || subQuestionInfo.type == Business.Enum.QuestionType.Survey
                        || subQuestionInfo.type == Business.Enum.QuestionType.Listen)
                    {
                        nos.Add(subQuestionInfo.no);
                    }
                }
            }

            // With no matching sub-question the page is not called at all.
            if (nos.Count > 0)
            {
                HtmlChromiumBrowserFunc.SetTeacherLayer(Chromium, nos);
            }
        }
        /// <summary>
        /// Stores the package first so it can be replayed; a null package leaves the page
        /// unchanged.
        /// </summary>
        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            _answerPackage = answerPackage;
            if (!loadedBrowser)
                return;

            if (answerPackage == null)
            {
                return;
            }

            this.ShowLoadingWaiting(false);

            string json = answerPackage.Json();
            HtmlChromiumBrowserFunc.LoadAnswer(Chromium, json, true);
        }

        private void Chromium_FrameLoadEnd()
        {
            // Marshalled to the dispatcher because the work reads WPF controls; _loadedBrowser is
            // set last, so the calls inside pass true explicitly.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                HtmlChromiumBrowserFunc.SetModeTeacher(this.Chromium);
                this.ShowTurnLeftRightButton(_index, true);

                HtmlChromiumBrowserFunc.ShowQuestionTeacherMark(this.Chromium);
                TeacherActivityMarkBarStateManager ss = TeacherActivityMarkBarStateManager.Instance();
                HtmlChromiumBrowserFunc.ShowQuestionTitle(this.Chromium, ss.ShowTitle);

                this.LoadQuestionByBrowser(_dradarelQuestion, true);
                this.LoadAnswerPackageByBrowser(_answerPackage, true);
                this.SetWriteLayer(_dradarelQuestion, true);

                this.BrowserBarControl.SetLoadHtmlEnd(true);
                this._loadedBrowser = true;
            }));
        }
        /// <summary>
        /// Example with 5 students: index 0 shows only right, index 4 only left, index 2 both.
        /// </summary>
        private void ShowTurnLeftRightButton(int index,bool loadedBrowser)
        {
            if (!loadedBrowser)
                return;

            int count = StudentListBox.Items.Count;
            HtmlChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, index > 0, index < count - 1 && count > 0 && index >= 0);
        }

        /// <summary>
        /// Saved in the shared state manager so the next Config restores the checkbox; the page is
        /// updated only once loaded, and focus returns to the browser.
        /// </summary>
        private void OnCheckedShowQuestion(object sender, RoutedEventArgs e)
        {
            TeacherActivityMarkBarStateManager ss = TeacherActivityMarkBarStateManager.Instance();
            ss.SaveShowTitle(true);
            if (_loadedBrowser)
            {
                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, true);
            }

            this.SetChromiumFocus();
        }

        private void OnUncheckedShowQuestion(object sender, RoutedEventArgs e)
        {
            TeacherActivityMarkBarStateManager ss = TeacherActivityMarkBarStateManager.Instance();
            ss.SaveShowTitle(false);
            if (_loadedBrowser)
            {
                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, false);
            }

            this.SetChromiumFocus();
        }

        private void OnCheckedShowAnswer(object sender, RoutedEventArgs e)
        {
            TeacherActivityMarkBarStateManager ss = TeacherActivityMarkBarStateManager.Instance();
            ss.SaveShowAnswer(true);
            if (_loadedBrowser)
            {
                // Even when ticked, the answer shows only if the question allows it.
                bool showAnswer = _dradarelQuestion != null && _dradarelQuestion.IsShowCorrectAnswer();
                HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);
            }

            this.SetChromiumFocus();
        }

        private void OnUncheckedShowAnswer(object sender, RoutedEventArgs e)
        {
            TeacherActivityMarkBarStateManager ss = TeacherActivityMarkBarStateManager.Instance();
            ss.SaveShowAnswer(false);
            if (_loadedBrowser)
            {
                HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, false);
            }

            this.SetChromiumFocus();
        }

        /// <summary>
        /// Background priority lets the current click finish before native focus moves to the
        /// browser window.
        /// </summary>
        private void SetChromiumFocus()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                SystemNativeMethods.SetFocus(this.Chromium.Chromium.Handle);
            }));
        }

        /// <summary>
        /// Blocks input and shows the popup for the save; the finally block restores both on early
        /// return and on exceptions, which are logged and toasted.
        /// </summary>
        private void SaveMarking(int index)
        {

            ShowLoadingWaiting(true);
            this.IsHitTestVisible = false;
            try
            {
                string htmlJson = HtmlChromiumBrowserFunc.SaveAnswer(Chromium);
                // An index outside the list throws here and ends in the catch block.
                int id = _isExplain ? 0 : _studentList[index].Id;
                string json = GetAnswerJson(htmlJson, id);
                // JSON that is empty, for another id or not marked is not saved.
                if (string.IsNullOrWhiteSpace(json))
                {
                    return;
                }

                DradarelAnswerPackage answerPackage = this.GetAnswerPackageByStudentId(id);
                bool changed = answerPackage.SetJson(json);

                //批阅保存，算作提交过
                answerPackage.Save();
                if (changed)
                {
                    _questionSubActivity.SetQuestionAnswer(id, answerPackage);
                    _questionSubActivity.SetCommentedStudent(id);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Write(ex);
                Toaster.Toast("SaveMarking 异常");
            }
            finally
            {
                ShowLoadingWaiting(false);
                this.IsHitTestVisible = true;
            }

        }

        /// <summary>
        /// Returns the page's data only when the result succeeded, its UserData converts to
        /// studentId and it is marked; otherwise an empty string. Example: page loaded for id 12
        /// but saving for id 15 returns empty. A non-numeric UserData throws and reaches
        /// SaveMarking's catch.
        /// </summary>
        private string GetAnswerJson(string json, int studentId)
        {
            string answerJson = string.Empty;

            HtmlAnswerResult answer = new HtmlAnswerResult(json);
            if (!answer.Suc)
            {
                return answerJson;
            }

            if (Convert.ToInt32(answer.AnswerData.UserData) != studentId)
            {
                return answerJson;
            }

            if (!answer.AnswerData.IsMark())
            {
                return answerJson;
            }

            answerJson = answer.Data;

            return answerJson;
        }

        private void ShowLoadingWaiting(bool visible)
        {
            LoadingPopup.IsOpen = visible;
        }

        /// <summary>
        /// Saves, then steps _index by one without a bounds check; the range is kept only by
        /// ShowTurnLeftRightButton hiding the end buttons.
        /// </summary>
        private void TurnPage(bool isLeft)
        {
            this.SaveMarking(_index);

            int index = isLeft ? _index - 1 : _index + 1;

            _index = index;
            this.ShowTurnLeftRightButton(_index, _loadedBrowser);

            this.LoadAnswerStudent(_studentList[_index]);
        }

        private void Chromium_OnTurnLeft()
        {
            this.TurnPage(true);
        }

        private void Chromium_OnTurnRight()
        {
            this.TurnPage(false);
        }

        /// <summary>
        /// Uses _student, set by LoadAnswerStudent; in explain mode id 0 creates the package if
        /// missing.
        /// </summary>
        private DradarelAnswerPackage GetCurrentAnswerPackage()
        {
            int id = _isExplain ? 0 : _student.Id;
            return GetAnswerPackageByStudentId(id);
        }

        /// <summary>
        /// Only a successful photo is used; it is limited to the maximum size, added as a resource
        /// to the current package, and its guid inserted into the named layer before the converter
        /// is disposed.
        /// </summary>
        private void Chromium_OnPhotoFinish(bool ok, BitmapImage image, string layername)
        {
            if (ok)
            {
                DradarelAnswerPackage answerPackage = GetCurrentAnswerPackage();

                var bm = BitmapImageConvertFunc.LimitTo(image, SiteConst.MaxImageSize);
                
                using (DradarelImageConverter convert = new DradarelImageConverter(bm))
                {
                    string guid = answerPackage.AddImageResource(convert.Image);
                    HtmlChromiumBrowserFunc.InsertFile(Chromium, guid, "Image", layername);
                }

            }
        }

        /// <summary>
        /// Loads the chosen file with the same size limit and inserts it as an image resource into
        /// the named layer.
        /// </summary>
        private void Chromium_OnSelectPicture(string fileName, string layername)
        {
            DradarelAnswerPackage answerPackage = GetCurrentAnswerPackage();

            var bm = BitmapImageLoader.Create(fileName, SiteConst.MaxImageSize);

            using (DradarelImageConverter convert = new DradarelImageConverter(bm))
            {
                string guid = answerPackage.AddImageResource(convert.Image);
                HtmlChromiumBrowserFunc.InsertFile(Chromium, guid, "Image", layername);
            }
        }
    }
}
