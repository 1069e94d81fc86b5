/*
 * Lets a teacher mark student answers to one question, or write an explanation over it, inside an
 * embedded Chromium page. The two Config overloads pick the mode: marking takes a student list and
 * a start index, while explanation uses no student list and uses answer key 0. The question and
 * answer package are kept in fields and sent to the page only once _loadedBrowser is true;
 * Chromium_FrameLoadEnd sends whatever was stored before that point. Changing student, turning
 * pages and going back all call SaveMarking for the current index before anything else is loaded.
 * Images inserted from a file or the camera go into a temporary package, and a later save for the
 * same ID reuses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Business.ViewModel;
using Newtonsoft.Json;
using VeldaRel.QuestionHtml;
using VeldaRel.Pages.Common;
using VeldaRel.Log;
using VeldaRel.Photo;
using System.Windows.Media.Imaging;

namespace VeldaRel.Pages.ClassTest
{
    /// <summary>
    /// TeacherActivityMarkControl.xaml 的交互逻辑
    /// </summary>
    public partial class TeacherActivityMarkControl : System.Windows.Controls.UserControl
    {
        // 判断插入文件是否完成
        private bool _fileInserting = false;

        // 插入文件计时器
        private readonly DelayTimer _insertImageFileTimer = new DelayTimer(100);

        // 描述题信息
        private DradarelQuestionSubActivity _questionSubActivity;

        // 学生答题信息
        private IList<AnswerStudent> _studentList;

        // 是否是讲解
        private bool _isExplain;

        // 插入图片的层名字
        private string _layername;

        // 判断拍照界面是否打开
        private bool _showPhoto;

        // 临时答案包
        private DradarelAnswerPackage _tempPackage;

        // 临时答案包对应的学生ID
        private int _tempPackageId;

        // 记录当前选中的未批阅学生下标
        private int _index = 0;

        // 记录当前选中的学生
        private AnswerStudent _student;

        // Activity Guid
        private string _guid;

        // 记录题目信息
        private DradarelQuestion _dradarelQuestion;

        // 记录答案包信息
        private DradarelAnswerPackage _answerPackage;

        // 是否加载了浏览器
        private bool _loadedBrowser = false;

        /// <summary>
        /// The handler is attached once here. Obj_InsertFile only starts the timer, so the file
        /// dialog opens from the timer tick and not inside the JavaScript callback.
        /// </summary>
        public TeacherActivityMarkControl()
        {
            InitializeComponent();

            _insertImageFileTimer.TimerTick += _insertImageFileTimer_TimerTick;
        }

        private bool _insertImageFileTimer_TimerTick()
        {
            // A tick that arrives while the dialog flag is set does nothing, so two dialogs cannot
            // open on top of each other.
            if (_fileInserting == true)
            {
                return true;
            }
            _fileInserting = true;

            string photofile = FileFilterDialog.OpenPicture(
                "选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
            if (string.IsNullOrWhiteSpace(photofile))
            {
                _fileInserting = false;
                return true;
            }

            _fileInserting = false;

            // Explanation mode keys its package by 0 instead of a student ID. Config(explain) and
            // SaveMarking use the same key.
            int uid = (_isExplain == true) ? 0 : _student.Id;
            _tempPackage = GetAnswerPackageByStudentId(uid);
            _tempPackageId = uid;
            // The picked file is added to the package, and the page inserts the returned name, not
            // the original path, into the layer named by the last InsertFile callback.
            string newfile = _tempPackage.AddResource(photofile);
            HtmlChromiumBrowserFunc.InsertFile(Chromium, newfile, "Image", _layername);
            return true;
        }

        // 配置批阅
        public bool Config(DradarelQuestionSubActivity questionSubActivity,
            IList<AnswerStudent> list, int index)
        {
            // An empty list or a negative index returns false before any field or control changes.
            if (questionSubActivity == null || list == null || list.Count == 0 || index < 0)
            {
                return false;
            }
            _isExplain = false;
            // Clearing the cached package stops a package taken during an earlier setup from being
            // reused for a matching student ID.
            _tempPackage = null;
            StudentListBorder.Visibility = Visibility.Visible;
            var stateManager = TeacherActivityMarkBarStateManager.Instance();
            BrowserBarControl.SetStateManaager(stateManager, Chromium);
            ShowQuestionCheckBox.IsChecked = stateManager.ShowTitle;
            ShowAnswerCheckBox.IsChecked = stateManager.ShowAnswer;

            ConfigChromium();

            _questionSubActivity = questionSubActivity;
            _studentList = list;
            // Setting ItemsSource to null first forces a rebind even when the same list comes
            // back; the selection drops to -1, which the selection handler ignores. Setting
            // SelectedIndex then raises the handler, which loads the chosen student.
            StudentListBox.ItemsSource = null;
            StudentListBox.ItemsSource = _studentList;
            StudentListBox.SelectedIndex = index;
            return true;
        }

        // 配置讲解
        public bool Config(DradarelQuestionSubActivity questionSubActivity)
        {
            if (questionSubActivity == null)
            {
                return false;
            }
            // Explanation mode hides the student list and shows the loading popup until a question
            // or answer reaches the page.
            _isExplain = true;
            StudentListBorder.Visibility = Visibility.Collapsed;
            BrowserBarControl.Visibility = Visibility.Visible;
            ShowLoadingWaiting(true);
            var stateManager = TeacherActivityMarkBarStateManager.Instance();
            BrowserBarControl.SetStateManaager(stateManager, Chromium);
            ShowQuestionCheckBox.IsChecked = stateManager.ShowTitle;
            ShowAnswerCheckBox.IsChecked = stateManager.ShowAnswer;

            _answerPackage = null;
            _tempPackage = null;

            _questionSubActivity = questionSubActivity;

            // 配置学生栏
            StudentListBox.ItemsSource = null;

            ConfigChromium();

            // With an empty ListBox, index 0 hides both arrows (0 > 0 is false and count > 0 is
            // false), but only once the browser is loaded.
            ShowTurnLeftRightButton(0, _loadedBrowser);

            // 加载题目
            string id = _questionSubActivity.QuestionGuid();
            DradarelQuestionManager questionManager = App.LocalDradarelCourseManager().QuestionLibrary();
            var question = questionManager.Find(id);
            if (question != null)
            {
                // Before the page has loaded, these calls only store the question and package, and
                // Chromium_FrameLoadEnd sends them later.
                LoadQuestionByBrowser(question, _loadedBrowser);
            }

            // 加载答案
            DradarelAnswerPackage answerPackage = _questionSubActivity.QuestionAnswer(0);
            LoadAnswerPackageByBrowser(answerPackage,_loadedBrowser);

            SetWriteLayer(_dradarelQuestion, _loadedBrowser);

            return true;
        }

        private void ConfigChromium()
        {
            // The first call loads the page and registers callbackObj, through which the page's
            // script raises TurnLeft, TurnRight and InsertFile. Later calls only reapply the
            // teacher-mark view and the title setting.
            if (!_loadedBrowser)
            {
                // 加载HTML文档
                Chromium.Address = SiteConst.QuestionHtml;

                // 注册Javascript调用的授权对象
                QuestionHtmlCallbackObjectForJs obj = new QuestionHtmlCallbackObjectForJs();
                obj.TurnLeft += new QuestionHtmlCallbackObjectForJs.TurnLeftEventHandle(Obj_TurnLeft);
                obj.TurnRight += new QuestionHtmlCallbackObjectForJs.TurnRightEventHandle(Obj_TurnRight);
                obj.InsertFile += new QuestionHtmlCallbackObjectForJs.InsertFileEventHandle(Obj_InsertFile);
                Chromium.Chromium.RegisterJsObject("callbackObj", obj, true);
            }
            else
            {
                HtmlChromiumBrowserFunc.ShowQuestionTeacherMark(Chromium);
                var stateManager = TeacherActivityMarkBarStateManager.Instance();
                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, stateManager.ShowTitle);
            }

        }

        private void Obj_TurnLeft(string msg)
        {
            TurnPage(true);
        }

        private void Obj_TurnRight(string msg)
        {
            TurnPage(false);
        }

        /// <summary>
        /// The save uses the old _index first, because SaveMarking checks the page's UserData
        /// against _studentList[index]. The index is not bounds-checked here;
        /// ShowTurnLeftRightButton hides the arrow at each end. StudentListBox's selection is not
        /// changed by turning pages.
        /// </summary>
        private void TurnPage(bool isLeft)
        {
            // 保存批改信息
            SaveMarking(_index);
            _index = isLeft ? _index - 1 : _index + 1;
            ShowTurnLeftRightButton(_index, _loadedBrowser);
            LoadAnswerStudent(_studentList[_index]);
        }

        private void Obj_InsertFile(
            QuestionHtmlCallbackObjectForJs.InsertFileType type, string layername)
        {
            // The layer name is kept so that whichever path finishes, camera or file dialog,
            // inserts into the layer the page asked for.
            _layername = layername;

            if (type == QuestionHtmlCallbackObjectForJs.InsertFileType.Photo)
            {
                if (App.PhotoViewer().Init() == true)
                {
                    ShowPhotoViewer();
                }
                else
                {
                    UserMessageBox.Show(Application.Current.MainWindow, "未找到拍照设备！请确保您的设备能够正常工作。",
                        "", false, true);
                }
            }
            else
            {
                // Every type other than Photo goes through the file dialog opened from the timer
                // tick.
                _insertImageFileTimer.Start();
            }
        }

        private void ShowPhotoViewer()
        {
            // The browser is hidden on every call, but _showPhoto stops PhotoFinish from being
            // subscribed twice and the viewer from being added twice.
            Chromium.ShowChromium(false);

            if (_showPhoto)
                return;

            _showPhoto = true;
            App.PhotoViewer().PhotoFinish += PhotoViewer_PhotoFinish;
            App.ViewContainer().Add(App.PhotoViewer());
        }

        private void HidePhotoViewer()
        {
            // This mirrors ShowPhotoViewer: the browser is always shown again, and the unsubscribe
            // and remove happen only if the viewer was open.
            Chromium.ShowChromium(true);

            if (!_showPhoto)
                return;

            _showPhoto = false;
            App.PhotoViewer().PhotoFinish -= PhotoViewer_PhotoFinish;
            App.ViewContainer().Remove(App.PhotoViewer());
        }

        private void PhotoViewer_PhotoFinish(bool ok, BitmapImage image)
        {
            // On cancel, only the viewer closes. On success the image goes into the same kind of
            // keyed temporary package as a file insert.
            if (ok)
            {
                int uid = (_isExplain == true) ? 0 : _student.Id;
                _tempPackage = GetAnswerPackageByStudentId(uid);
                _tempPackageId = uid;

                // 将图片当相机图片资源
                BitmapImageToDradarelImageConverter converter = new BitmapImageToDradarelImageConverter(image);
                string newfile = _tempPackage.AddImageResource(converter.Image());
                HtmlChromiumBrowserFunc.InsertFile(Chromium, newfile, "Image", _layername);
            }

            HidePhotoViewer();
        }

        /// <summary>
        /// Image-insert callers store the result in _tempPackage and _tempPackageId, while
        /// SaveMarking only reads through this method.
        /// </summary>
        private DradarelAnswerPackage GetAnswerPackageByStudentId(int id)
        {
            // _tempPackage is reused for the id it was taken for, so repeated inserts and the
            // later save share one package. For a student with no stored package, a new one is created and
            // appended. It is linked to the student only when SaveMarking sees a change.
            if (_tempPackage != null && id == _tempPackageId)
                return _tempPackage;

            DradarelAnswerPackage answerPackage = _questionSubActivity.QuestionAnswer(id);
            if (answerPackage == null)
            {
                answerPackage = App.UserAnswerPackageManager().CreateItem(null);
                App.UserAnswerPackageManager().Append(answerPackage);
            }
            return answerPackage;
        }

        // 根据下标加载批改信息
        private void LoadAnswerStudentByIndex(int index)
        {
            // _index is set before loading, because LoadQuestionByBrowser reads
            // _studentList[_index] to get the ID passed to the page.
            _index = index;
            ShowTurnLeftRightButton(index, _loadedBrowser);

            AnswerStudent student = _studentList[index];
            LoadAnswerStudent(student);
        }

        // 加载批改信息
        private void LoadAnswerStudent(AnswerStudent student)
        {
            NameTextBlock.Text = student.Name;
            _student = student;
            // 加载题目
            string id = _questionSubActivity.QuestionGuid();
            DradarelQuestionManager questionManager = App.LocalDradarelCourseManager().QuestionLibrary();
            var question = questionManager.Find(id);
            if (question != null)
            {
                LoadQuestionByBrowser(question, _loadedBrowser);
            }

            // 加载答案包
            LoadAnswerPackage(student);
        }

        // 加载作答批改
        private void LoadAnswerPackage(AnswerStudent student)
        {
            ShowLoadingWaiting(false);
            // Explanation mode reads package 0; marking reads the selected student's package.
            int uid = (_isExplain == true) ? 0 : student.Id;
            DradarelAnswerPackage answerPackage = _questionSubActivity.QuestionAnswer(uid);
            LoadAnswerPackageByBrowser(answerPackage, _loadedBrowser);
            SetWriteLayer(_dradarelQuestion, _loadedBrowser);
        }

        private void StudentListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = ((ListBox)sender).SelectedIndex;
            // -1 occurs while ItemsSource is being reset, and it is ignored so no save or load
            // happens with an invalid index.
            if (index == -1)
                return;
            // A save runs only after the page has loaded, and it uses the previous _index before
            // LoadAnswerStudentByIndex replaces it.
            if (_loadedBrowser)
            {
                SaveMarking(_index);
            }
            LoadAnswerStudentByIndex(index);
        }

        private void OnGoback(object sender, RoutedEventArgs e)
        {
            SaveMarking(_index);
            Goback();
        }

        private void Goback()
        {
            // This clears the list instance passed to Config, so the caller's list ends up empty.
            _studentList?.Clear();
            OnComplete();
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {          
            // The browser is disposed before subscribers hear of completion.
            Chromium.Dispose();
            CompleteEventHandle handler = Complete;
            if (handler != null)
                handler();
        }

        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            // The question is stored even when the page is not loaded, so Chromium_FrameLoadEnd
            // can send it later.
            _dradarelQuestion = dradarelQuestion;

            if (!loadedBrowser)
                return;

            if (dradarelQuestion == null)
            {
                return;
            }
            ShowLoadingWaiting(false);
            // The answer shows only when the question allows it and the checkbox is checked; a
            // checked box with IsShowCorrectAnswer false gives false.
            bool showAnswer = (_dradarelQuestion.IsShowCorrectAnswer() && ShowAnswerCheckBox.IsChecked == true) ? true : false;
            HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);
            int uid = (_isExplain == true) ? 0 : _studentList[_index].Id;
            string questionJson = dradarelQuestion.GetRenderJson();
            HtmlChromiumBrowserFunc.LoadQuestions(Chromium, questionJson, uid.ToString());
            BrowserBarControl.Reset();
        }

        private void SetWriteLayer(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            if (!loadedBrowser)
                return;
            if (dradarelQuestion == null)
            {
                return;
            }
            // 加载的时候就把老师讲解、批阅图层设置显示
            int count = dradarelQuestion.GetSubQuestionCount();

            List<int> noList = new List<int>();
            for (int i = 0; i < count; i++)
            {
                DradarelSubQuestionInfo info = dradarelQuestion.GetSubQuestionInfo(i);

                // 讲解
                if (_isExplain)
                {
                    noList.Add(info.no);
                }
                // 批阅
                else
                {
                    if (info.type == QuestionType.Subjective ||
                        info.type == QuestionType.Survey ||
                        info.type == QuestionType.Listen)
                    {
                        noList.Add(info.no);
                    }
                }
            }

            if (noList.Count > 0)
            {
                HtmlChromiumBrowserFunc.SetTeacherLayer(Chromium, noList);
            }
        }

        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            // The package is stored even when the page is not loaded, so Chromium_FrameLoadEnd can
            // send it later.
            _answerPackage = answerPackage;

            if (!loadedBrowser)
                return;

            if (answerPackage == null)
            {
                return;
            }
            ShowLoadingWaiting(false);
            string json = answerPackage.Json();
            HtmlChromiumBrowserFunc.LoadAnswer(Chromium, json, true);
        }

        private void Chromium_FrameLoadEnd()
        {
            // The work is queued on the application dispatcher, so the browser calls and control
            // properties run on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                HtmlChromiumBrowserFunc.SetModeTeacher(Chromium);
                ShowTurnLeftRightButton(_index, true);
                HtmlChromiumBrowserFunc.ShowQuestionTeacherMark(Chromium);
                var stateManager = TeacherActivityMarkBarStateManager.Instance();
                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, stateManager.ShowTitle);
                // _loadedBrowser is set only at the end, so the replay calls pass true explicitly.
                // Every call made before this point only stored values.
                LoadQuestionByBrowser(_dradarelQuestion, true);
                LoadAnswerPackageByBrowser(_answerPackage, true);
                SetWriteLayer(_dradarelQuestion, true);
                BrowserBarControl.SetLoadHtmlEnd(true);
                _loadedBrowser = true;
            }));
        }

        private void ShowTurnLeftRightButton(int index, bool loadedBrowser)
        {
            if (!loadedBrowser)
                return;
            // For example, with three students, index 0 shows only the right arrow and index 2
            // shows only the left; an empty list hides both.
            int count = StudentListBox.Items.Count;
            HtmlChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium,
                (index > 0),
                ((index < count - 1) && count > 0 && index >= 0));
        }

        // 显示题目
        private void OnCheckedShowQuestion(object sender, RoutedEventArgs e)
        {
            var stateManager = TeacherActivityMarkBarStateManager.Instance();
            // The choice is saved even before the page loads, and both Config overloads read it
            // back into the checkbox.
            stateManager.SaveShowTitle(true);
            if (_loadedBrowser)
            {
                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, true);
            }
            SetChromiumFocus();
        }
        private void OnUncheckedShowQuestion(object sender, RoutedEventArgs e)
        {
            var stateManager = TeacherActivityMarkBarStateManager.Instance();
            stateManager.SaveShowTitle(false);
            if (_loadedBrowser)
            {
                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, false);
            }
            SetChromiumFocus();
        }

        // 显示答案
        private void OnCheckedShowAnswer(object sender, RoutedEventArgs e)
        {
            var stateManager = TeacherActivityMarkBarStateManager.Instance();
            stateManager.SaveShowAnswer(true);
            if (_loadedBrowser)
            {
                // The null check covers the box being ticked before any question has been stored.
                bool showAnswer = (_dradarelQuestion != null && _dradarelQuestion.IsShowCorrectAnswer()) ? true : false;
                HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);
            }
            SetChromiumFocus();
        }
        private void OnUncheckedShowAnswer(object sender, RoutedEventArgs e)
        {
            var stateManager = TeacherActivityMarkBarStateManager.Instance();
            stateManager.SaveShowAnswer(false);
            if (_loadedBrowser)
            {
                HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, false);
            }
            SetChromiumFocus();
        }

        private void SetChromiumFocus()
        {
            // Background priority delays the focus call until higher-priority dispatcher work has
            // run, so the keyboard returns to the browser's native window after the click.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                SystemNativeMethods.SetFocus(Chromium.Chromium.Handle); 
            })); 
        }

        private void SaveMarking(int index)
        {
            // 显示等待窗口
            ShowLoadingWaiting(true);
            // 添加标志，禁止鼠标、键盘操作
            IsHitTestVisible = false;
            try
            {
                string answerJsonData = HtmlChromiumBrowserFunc.SaveAnswer(Chromium);
                // 隐藏等待窗口
                ShowLoadingWaiting(false);
                // 去掉鼠标、键盘禁止操作
                IsHitTestVisible = true;
                // An empty reply saves nothing and leaves the stored package unchanged.
                if (string.IsNullOrWhiteSpace(answerJsonData))
                {
                    return;
                }

                HtmlResult<object> obj = JsonConvert.DeserializeObject<HtmlResult<object>>(answerJsonData);
                if (!obj.Success || obj.Data == null)
                {
                    return;
                }

                // Data arrives untyped, so it is serialized again and read as a typed list.
                string strJson = JsonConvert.SerializeObject(obj.Data);
                IList<HtmlAnswerData> list = JsonConvert.DeserializeObject<IList<HtmlAnswerData>>(strJson);

                // Only the first entry is checked; an empty list or an entry with no items saves
                // nothing.
                if (list.Count <= 0 || list[0].Items.Length == 0)
                {
                    return;
                }

                // 判断获取的UserData(学生ID)是否正确
                int uid = (_isExplain == true) ? 0 : _studentList[index].Id;
                // If the page's UserData is not the ID for this index, the marks are dropped
                // instead of being written to another student's package.
                if (Convert.ToInt32(list[0].UserData) != uid)
                {
                    return;
                }

                if (!list[0].IsMark())
                {
                    return;
                }

                // The whole Data array is stored, not just the first entry.
                string info = JsonConvert.SerializeObject(obj.Data);
                DradarelAnswerPackage answerPackage = GetAnswerPackageByStudentId(uid);
                // The package is saved every time, but it is linked to the student and the student
                // is marked as commented only when SetJson reports a change.
                bool isChanged = answerPackage.SetJson(info);
                answerPackage.Save();

                if (isChanged)
                {
                    _questionSubActivity.SetQuestionAnswer(uid, answerPackage);
                    _questionSubActivity.SetCommentedStudent(uid);
                }
            }
            catch (Exception ex)
            {
                ShowLoadingWaiting(false);
                IsHitTestVisible = true;
                LogHelper.Write(ex);
                Toaster.Toast("SaveMarking 异常");
            }
        }

        private void ShowLoadingWaiting(bool visible)
        {
            LoadingPopup.IsOpen = visible;
        }
    }
}
