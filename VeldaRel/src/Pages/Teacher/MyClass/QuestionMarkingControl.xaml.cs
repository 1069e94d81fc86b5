/*
 * Drives a teacher's marking view for one question across a list of students. The question and
 * each student's answer package are shown in an embedded browser, and the teacher records a score
 * from 0 to 5 plus annotations. Config starts a chain of asynchronous steps: a question-info
 * command, a question download, a notation-score query that fills the student list, then selecting
 * a student, which downloads that student's answer package. Leaving a student, by list selection
 * or the back button, first pulls the annotation JSON out of the browser into the package, then
 * uploads the zipped package, the score, or both. The result handlers of those commands perform
 * the navigation recorded in _nextIndex and _isGoback. Browser calls wait for the frame-load
 * handler; until then the question and package are only stored, and that handler replays them.
 */
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.Photo;
using VeldaRel.QuestionHtml;
using VeldaRel.Waiting;
using Newtonsoft.Json;
using NimCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace VeldaRel.Pages.Teacher.MyClass
{
    public partial class QuestionMarkingControl : UserControl, IDownloadTaskSponsor
    {
        /// <summary>
        /// The constructor adds six score items, 0 through 5 in order, so an item's index in
        /// ScoreListBox equals its score. SelectedIndex is therefore read as the score throughout,
        /// and -1 means no score is selected.
        /// </summary>
        private readonly ScoreListViewModel _scoreListViewModel = new ScoreListViewModel();
        /// <summary>
        /// Set while the picture dialog is open, so that another timer tick cannot open a second
        /// dialog.
        /// </summary>
        private bool _fileInserting;
        /// <summary>
        /// Started by Obj_InsertFile, so the picture dialog opens from the timer tick rather than
        /// inside the browser's insert-file callback.
        /// </summary>
        private readonly DelayTimer _insertImageFileTimer = new DelayTimer(100);
        /// <summary>
        /// Size of the list given to Config; OnScoreItemClick compares the selected row against it
        /// to detect the last student.
        /// </summary>
        private int _count;
        private int _classId;
        private int _courseId;
        private int _questionId;
        /// <summary>
        /// Ids of every student in the Config list, sent with the notation-score query.
        /// </summary>
        private IList<int> _studentIdList;
        /// <summary>
        /// Row of the student whose answer is shown. It is updated only in SelectStudent, so during
        /// a selection change it still holds the student being left.
        /// </summary>
        private int _index;
        /// <summary>
        /// Row to open once an asynchronous upload or notation update finishes; it is -1 when the
        /// sequence was started by going back.
        /// </summary>
        private int _nextIndex;
        private QuestionType _type;
        /// <summary>
        /// Becomes true whenever an add-or-update notation command is posted, and is reported to
        /// CompleteAnnotation subscribers.
        /// </summary>
        private bool _changed;
        private bool _canMark;
        private int _studentId;
        /// <summary>
        /// Layer name supplied by the browser's insert-file callback and passed back when the
        /// chosen picture or photo is inserted.
        /// </summary>
        private string _layername;
        private bool _showPhoto;
        /// <summary>
        /// Student entry whose answer package is loaded; the upload and notation handlers write
        /// their results into it.
        /// </summary>
        private TeacherAnnotaion _currentAnnotaion;
        private bool _isGoback;
        /// <summary>
        /// Question guid from the question-info response, used to find the downloaded question in
        /// the question manager.
        /// </summary>
        private string _questionGuid;
        /// <summary>
        /// Last question handed to LoadQuestionByBrowser, kept so the frame-load handler and the
        /// answer-package completion can reuse it.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;

        /// <summary>
        /// Backing list for StudentListBox with one entry per student. Config rebuilds it, and the
        /// notation query fills in scores and answer-file details.
        /// </summary>
        private readonly List<TeacherAnnotaion> _annotationAnswerList = new List<TeacherAnnotaion>();
        /// <summary>
        /// Set at the end of the frame-load handler; while it is false, browser calls are skipped
        /// and state is only stored.
        /// </summary>
        private bool _loadedBrowser;

        public QuestionMarkingControl()
        {
            InitializeComponent();
            _insertImageFileTimer.TimerTick += _insertImageFileTimer_TimerTick;
            for (int i = 0; i < 6; i++)
            {
                _scoreListViewModel.Items.Add(new ScoreInfo { Score = i });
            }
            ScoreListBox.DataContext = _scoreListViewModel;
        }

        private bool _insertImageFileTimer_TimerTick()
        {
            // Ignore ticks while a dialog opened by an earlier tick is still open.
            if (_fileInserting)
            {
                return true;
            }
            _fileInserting = true;
            string file = FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
            if (string.IsNullOrWhiteSpace(file))
            {
                _fileInserting = false;
                return true;
            }
            _fileInserting = false;
            // The chosen file is dropped when no answer package is attached, since there is
            // nowhere to store it.
            if (_currentAnnotaion?.AnswerPackage == null)
            {
                return true;
            }
            var package = _currentAnnotaion.AnswerPackage;
            // The file is added to the package as a resource first; the browser inserts the name
            // the package returns, not the original path.
            string fileName = package.AddResource(file);
            HtmlChromiumBrowserFunc.InsertFile(Chromium, fileName, "Image", _layername);
            return true;
        }

        #region IDownloadTaskSponsor Members

        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
        }

        /// <summary>
        /// Receives completion for the question and answer-package tasks that this control started
        /// with itself as sponsor.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            switch (task.TaskType())
            {
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion:
                    {
                        if (!suc)
                        {
                            //获取题失败，进入教师课程页面
                            ToastMessage("测验题下载失败。\r\n" + errorDescription);
                            ShowLoadStateLayout(1, LoadState.Failed);
                            Goback();
                        }
                        else
                        {
                            // Wraps the same native task pointer as a question task to reach its
                            // question manager. If no question with _questionGuid is found,
                            // nothing further happens.
                            var task2 = new DradarelQuestionDownloadTask(task.Ptr(), true);
                            DradarelQuestionManager questionManager = task2.QuestionManager();
                            var question = questionManager?.Find(_questionGuid);
                            if (question == null)
                            {
                                return;
                            }
                            // The notation-score query is sent only once the question exists; its
                            // handler fills the list and opens the starting student.
                            PostNewGetNotationScoreInTeacherCommand(_courseId, _classId, _questionId, _studentIdList);
                        }
                    }
                    break;

                case DradarelDownloadTaskType.DradarelDownloadTaskTypeAnswerPackage:
                    {
                        if(!suc)
                        {
                            // On failure the view closes through Goback, which raises
                            // CompleteAnnotation and clears the student list.
                            ShowLoadStateLayout(0, LoadState.Failed);
                            ToastMessage("答题包下载失败。\r\n" + errorDescription);
                            Goback();
                        }
                        else
                        {
                            // SelectStudent set _currentAnnotaion before this download started, so
                            // the package is looked up by that student's answer-file guid and
                            // attached to it, even when the lookup gives null.
                            DradarelAnswerPackage package = App.AnswerPackageManager().Find(_currentAnnotaion.AnswerFileGuid);
                            _currentAnnotaion.AnswerPackage = package;
                            if(package != null)
                            {
                                // Both browser calls do nothing until the frame has loaded; in
                                // that case the frame-load handler shows the attached package
                                // later.
                                LoadAnswerPackageByBrowser(package, _loadedBrowser);
                                if (_canMark)
                                {
                                    SetWriteLayer(_dradarelQuestion, _loadedBrowser);
                                }
                            }
                        }
                    }
                    break;
            }




        }

        #endregion

        /// <summary>
        /// Cleared around programmatic selection changes. StudentListBox_OnSelectionChanged then
        /// skips saving and uploading, and only SelectStudent runs.
        /// </summary>
        private bool _userSet = true;

        /// <summary>
        /// Resets the view for a new question and student list, with index as the row to open
        /// first; index must be a valid position in list. The browser's JS callbacks are registered
        /// only while the frame has not loaded, and the method ends by posting the question-info
        /// command.
        /// </summary>
        public void Config(List<AnswerStudent> list, int index, int classId, int courseId, int questionId, QuestionType type,
            bool canMark)
        {
            if (!_loadedBrowser)
            {
                Chromium.Address = SiteConst.QuestionHtml;
                var callbackForJs = new QuestionHtmlCallbackObjectForJs();
                callbackForJs.TurnLeft += Obj_TurnLeft;
                callbackForJs.TurnRight += Obj_TurnRight;
                callbackForJs.InsertFile += Obj_InsertFile;
                Chromium.Chromium.RegisterJsObject("callbackObj", callbackForJs);
            }

            _studentId = list[index].Id;
            _changed = false;
            ScoreListBox.SelectedIndex = -1;
            _isGoback = false;
            _type = type;
            _index = index;
            _classId = classId;
            _courseId = courseId;
            _questionId = questionId;
            _count = list.Count;
            _canMark = canMark;

            StudentListBox.SelectedIndex = -1;
            StudentListBox.ItemsSource = null;
            StudentListBox.ItemsSource = _annotationAnswerList;

            var manager = MarkingBrowserBarStateManager.Instance();
            ShowTitleCheckBox.IsChecked = manager.ShowTitle;
            ShowAnswerCheckBox.IsChecked = manager.ShowAnswer;

            // Without marking rights, the browser toolbar and score panel are hidden, and both
            // SaveMarking and UploadNotaionAndScore return without doing anything.
            if (_canMark)
            {
                BrowserBarControl.SetStateManaager(manager, Chromium);
                ScoreGrid.Visibility = Visibility.Visible;
            }
            else
            {
                BrowserBarControl.Visibility = Visibility.Collapsed;
                ScoreGrid.Visibility = Visibility.Collapsed;
            }

            _annotationAnswerList.Clear();
            // Every student starts unmarked; scores and answer-file details arrive later from the
            // notation-score query.
            foreach (TeacherAnnotaion teacherAnnotaion in list.Select(t => new TeacherAnnotaion { Id = t.Id, Name = t.Name, Marked = false }))
            {
                _annotationAnswerList.Add(teacherAnnotaion);
            }
            AutoFlipCheckBox.IsChecked = false;

            _studentIdList = new List<int>();
            foreach (AnswerStudent i in list)
            {
                _studentIdList.Add(i.Id);
            }

            ShowLoadStateLayout(0, LoadState.Loading, "获取试题下载信息");
            // The question is cleared so that the frame-load handler cannot replay a previous
            // question before the new download completes.
            _dradarelQuestion = null;
            PostNewQuestionInfosCommand(_questionId);
        }

        private void Obj_TurnLeft(string msg)
        {
            // The browser's arrow buttons only change the list selection; saving, uploading and
            // loading then follow from the selection-changed handler, as for a click.
            int select = _index - 1;
            StudentListBox.SelectedIndex = select;
        }

        private void Obj_TurnRight(string msg)
        {
            int select = _index + 1;
            // Stops at the last row so the selection never moves past the list.
            if (select > StudentListBox.Items.Count - 1)
            {
                return;
            }
            StudentListBox.SelectedIndex = select;
        }

        private void Obj_InsertFile(QuestionHtmlCallbackObjectForJs.InsertFileType type, string layername)
        {
            _layername = layername;
            // A photo request opens the camera viewer if a capture device initializes; any other
            // type starts the timer that opens a picture file dialog.
            if (type == QuestionHtmlCallbackObjectForJs.InsertFileType.Photo)
            {
                if (App.PhotoViewer().Init())
                {
                    ShowPhotoViewer();
                }
                else
                {
                    UserMessageBox.Show(Application.Current.MainWindow, "未找到拍照设备！请确保您的设备能够正常工作。", "", false, true);
                }
            }
            else
            {
                _insertImageFileTimer.Start();
            }
        }

        private void ShowPhotoViewer()
        {
            // The browser is hidden before the guard, so it is hidden even when the viewer is
            // already open; the guard keeps PhotoFinish subscribed only once.
            Chromium.ShowChromium(false);
            if (_showPhoto)
            {
                return;
            }
            _showPhoto = true;
            App.PhotoViewer().PhotoFinish += PhotoViewer_PhotoFinish;
            App.ViewContainer().Add(App.PhotoViewer());
        }

        private void HidePhotoViewer()
        {
            // The browser is always shown again, while the unsubscription and viewer removal run
            // only if the viewer was open.
            Chromium.ShowChromium(true);
            if (!_showPhoto)
            {
                return;
            }
            _showPhoto = false;
            App.PhotoViewer().PhotoFinish -= PhotoViewer_PhotoFinish;
            App.ViewContainer().Remove(App.PhotoViewer());
        }

        private void PhotoViewer_PhotoFinish(bool ok, System.Windows.Media.Imaging.BitmapImage image)
        {
            // When ok is false the viewer closes directly. When a package is attached, the photo
            // is stored as an image resource and inserted into the layer from the last insert
            // request before the viewer closes.
            if (ok)
            {
                if (_currentAnnotaion?.AnswerPackage == null)
                {
                    return;
                }
                DradarelAnswerPackage package = _currentAnnotaion.AnswerPackage;
                var imageConverter = new BitmapImageToDradarelImageConverter(image);
                var fileName = package.AddImageResource(imageConverter.Image());
                HtmlChromiumBrowserFunc.InsertFile(Chromium, fileName, "Image", _layername);
            }
            HidePhotoViewer();
        }

        /// <summary>
        /// 跳转到指定学生
        /// </summary>
        /// <param name="index"></param>
        private void GoToStudent(int index)
        {
            // The selection is set with _userSet cleared, so the selection-changed handler neither
            // saves nor uploads again; SelectStudent then loads the student explicitly.
            _userSet = false;
            StudentListBox.SelectedIndex = index;
            SelectStudent(index);
            _userSet = true;
        }

        /// <summary>
        /// When this handler runs, the list already shows the new row. _index, _currentAnnotaion
        /// and the score selection still belong to the student being left, so they are saved and
        /// sent first.
        /// </summary>
        private void StudentListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_userSet)
            {
                return;
            }
            ShowLoadStateLayout(0, LoadState.Loading, "正在保存批注");
            SaveMarking(_index);
            int score = ScoreListBox.SelectedIndex;
            var listBox = (ListBox)sender;
            int nextIndex = listBox.SelectedIndex;
            // GoNotationScore returns -1 only on failure, and navigation then happens here without
            // sending anything. Otherwise GoNotationScore navigates itself or leaves it to the
            // upload and notation handlers.
            int ret = GoNotationScore(score, _currentAnnotaion, nextIndex, false);
            if (ret == -1)
            {
                GoToStudent(nextIndex);
            }
        }

        private void SelectStudent(int index)
        {
            // A cleared selection (-1) leaves the current student in place.
            if (index <= -1)
            {
                return;
            }
            _index = index;
            var selectItem = (TeacherAnnotaion)StudentListBox.SelectedItem;
            if (selectItem == null)
            {
                return;
            }
            _studentId = selectItem.Id;
            DradarelQuestionManager dradarelQuestionManager = App.CacheDradarelCourseManager().QuestionLibrary();
            // The question comes from the cached question library by the guid from the
            // question-info response and is reloaded for this student.
            LoadQuestionByBrowser(dradarelQuestionManager?.Find(_questionGuid), _loadedBrowser);
            ShowTurnLeftRightButton(_index, _loadedBrowser);
            _currentAnnotaion = selectItem;
            // Because the score items run from 0 to 5 in order, the stored score doubles as the
            // list index; a score of 3 selects the fourth item.
            ScoreListBox.SelectedIndex = selectItem.Score;
            ShowLoadStateLayout(0, LoadState.Loading);
            //下载答题包
            if (!string.IsNullOrWhiteSpace(selectItem.AnswerFileUrl))
            {
                ShowLoadStateLayout(0, LoadState.Loading, "下载答题包");
                DradarelAnswerPackageDownloadTask task = App.DownloadTaskManager().CreateAnswerPackageTask(App.AnswerPackageManager());
                // The download URL is the subjective-file root plus the stored relative URL; the
                // guid and version identify the package in the answer-package manager.
                task.SetDownloadFile(
                    selectItem.AnswerFileGuid,
                    (int)selectItem.AnswerFileVersion,
                    PublicBusiness.RootUrlListModel.SubjectiveFileUrl + selectItem.AnswerFileUrl);
                var request = new DownloadRequest
                {
                    Sponsor = this,
                    Task = task
                };
                App.DownloadTaskManager().StartTask(request);
            }
            else
            {
                ShowLoadStateLayout(0, LoadState.Success);
                ToastMessage("没有答题包。");
            }
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            // Runs the same save-then-send sequence as leaving a student, with nextIndex -1 and
            // isGoback set, so the handlers finish by closing the view.
            SaveMarking(_index);
            int score = ScoreListBox.SelectedIndex;
            int ret = GoNotationScore(score, _currentAnnotaion, -1, true);
            if (ret == -1)
            {
                // After a failed save or upload the user may close anyway; this path raises the
                // event directly rather than calling Goback.
                if (UserMessageBox.Show(Application.Current.MainWindow, "保存批注包失败,仍然返回？", "提示", false, true))
                {
                    OnCompleteAnnotation(_changed);
                }
            }
        }

        #region 事件抛出

        public event CompleteAnnotationEventHandle CompleteAnnotation;

        protected virtual void OnCompleteAnnotation(bool changed)
        {
            // The browser control is disposed before subscribers are notified with the changed
            // flag.
            Chromium.Dispose();
            CompleteAnnotationEventHandle handler = CompleteAnnotation;
            if (handler != null) handler(changed);
        }

        #endregion

        private void Goback()
        {
            OnCompleteAnnotation(_changed);
            _annotationAnswerList.Clear();
        }

        /// <summary>
        /// 保存批注包
        /// </summary>
        /// <param name="annotaion"></param>
        /// <returns></returns>
        private bool SaveMarkingPackage(TeacherAnnotaion annotaion)
        {
            // Reports success only when an answer package is attached; SaveMarking does the
            // writing into the package.
            if (annotaion.AnswerPackage == null)
            {
                return false;
            }
            return true;
        }

        //上传批注包
        private void PostNewUploadMarkingPackage(string path)
        {
            // The zip path travels as DeliveryParam, so a retry from the result handler resends
            // the same file.
            var command = new CommandOfUploadNotationFile() { DeliveryParam = path };
            command.NotifyResult += UploadNotationFile_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        #region Asynchronous notification Handles

        private void UploadNotationFile_NotifyResult(Command cmd)
        {
            // On failure or an empty model the user may retry the upload. Declining still performs
            // the pending navigation from _isGoback and _nextIndex, and no score is sent.
            if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                if (ShowNotify(cmd.GetErrorMessage() + "\n是否重新发起上传？"))
                {
                    PostNewUploadMarkingPackage((string)cmd.DeliveryParam);
                }
                else
                {
                    ShowLoadStateLayout(1, LoadState.Failed, "取消上传");
                    if (_isGoback)
                    {
                        Goback();
                    }
                    else
                    {
                        GoToStudent(_nextIndex);
                    }
                }
                return;
            }

            //批注包上传成功
            var model = (UploadCourseModel)cmd.Model;
            // The uploaded package URL is stored first, because the notation parameters read it
            // back as NotationUrl.
            _currentAnnotaion.AnswerFileUrl = model.SourceFileUrl;

            int score = ScoreListBox.SelectedIndex;
            ShowLoadStateLayout(1, LoadState.Loading, "添加批注打分信息");
            // The notation type is None when the stored score equals the selected one and Score
            // otherwise, so the new package is registered in both cases; stored 2 with 2 selected
            // gives None.
            PostNewAddOrUpdateTeacherNotation(
                _currentAnnotaion.Score == score
                    ? NotationType.None
                    : NotationType.Score,
                                             _currentAnnotaion,
                                             score);
        }

        #region 批注＋打分

        private int GoNotationScore(int score, TeacherAnnotaion current, int nextIndex, bool isGoback)
        {
            // Stores where to go next before sending, because the asynchronous result handlers
            // read these fields. A result of 0 navigates at once, a result of 1 leaves navigation
            // to those handlers, and only -1 is passed back.
            _isGoback = isGoback;
            _nextIndex = nextIndex;
            //Update Notation
            int ret = UploadNotaionAndScore(score, current);
            if (ret == -1) //Failed
            {
                return ret;
            }
            if (ret == 0)
            {
                if (isGoback)
                {
                    Goback();
                }
                else
                {
                    GoToStudent(_nextIndex);
                }
            }
            return 0;
        }

        /// <summary>
        /// 上传批注包和打分的情况
        /// </summary>
        /// <param name="score"></param>
        /// <param name="current"></param>
        /// <returns>
        /// 1,需要上传批注包;
        /// 0 ,不进行上传,也不进行保存;
        /// -1 ,保存失败,或上传失败
        /// </returns>
        private int UploadNotaionAndScore(int score, TeacherAnnotaion current)
        {
            //可能学生点击超过了列表大小
            if (!_canMark || current == null)
            {
                // Without marking rights or a current student nothing is sent, and the caller
                // navigates immediately.
                return 0;
            }

            //保存批注包
            bool ret = SaveMarkingPackage(current);
            //保存批注包失败后,不处理批注和分数
            if (!ret)
            {
                return -1;
            }
            // A changed package takes precedence. The upload handler sends the score afterwards,
            // so one call never posts both commands.
            if (IsMarkingPackageChanged(current))
            {
                //上传批注包
                string file = current.AnswerPackage.ZipFile();
                // A missing zip file aborts with -1 and nothing is posted.
                if (!File.Exists(file))
                {
                    ToastMessage("找不到批注包文件。");
                    return -1;
                }
                ShowLoadStateLayout(1, LoadState.Loading, "上传批注包");
                PostNewUploadMarkingPackage(file);
                LogHelper.Write($"PostNewUploadMarkingPackage Zip:{file}");
                return 1;
            }
            // Both callers pass _currentAnnotaion as current, so this compares the stored score
            // with the selected one. With stored 2 and selected 4, a Score update carrying 4 is
            // posted and 1 is returned.
            if (_currentAnnotaion.Score != score)
            {
                //上传分数
                ShowLoadStateLayout(1, LoadState.Loading, "添加批注打分信息");
                PostNewAddOrUpdateTeacherNotation(
                NotationType.Score,
                                                    current,
                                                    score);
                return 1;
            }

            //未改动原批注包,批注选项未变,不上传批注
            return 0;
        }

        private bool IsMarkingPackageChanged(TeacherAnnotaion item)
        {
            if (item == null)
            {
                return false;
            }
            return item.MarkingPackageChanged;
        }

        private void PostNewAddOrUpdateTeacherNotation(NotationType type, TeacherAnnotaion annotaion, int score)
        {
            // Every call marks the session as changed. When a package is attached, its stored URL
            // and guid are added to the parameters.
            _changed = true;

            var param = new NotationParams
            {
                NotationType = (int)type,
                ClassId = _classId,
                CourseId = _courseId,
                QuestionId = _questionId,
                StudentId = annotaion.Id,
                TeacherId = App.UserConfigInfos().Id,
                Score = score
            };
            DradarelAnswerPackage markingPackage = annotaion.AnswerPackage;
            if (markingPackage != null)
            {
                param.NotationUrl = annotaion.AnswerFileUrl;
                param.NotationGuid = markingPackage.Guid();
            }
            PostNewAddOrUpdateTeacherNotation(param);
        }

        private void PostNewAddOrUpdateTeacherNotation(NotationParams param)
        {
            // Takes a ready parameter object, so the result handler can resend exactly the same
            // parameters on retry.
            var command = new CommandOfAddOrUpdateTeacherNotation() { DeliveryParam = param };
            command.NotifyResult += AddOrUpdateTeacherNotation_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void AddOrUpdateTeacherNotation_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                // The retry and decline behave as in the upload handler; declining still performs
                // the pending navigation.
                if (ShowNotify(cmd.GetErrorMessage() + "\n是否重新发起上传？"))
                {
                    PostNewAddOrUpdateTeacherNotation((NotationParams)cmd.DeliveryParam);
                }
                else
                {
                    ShowLoadStateLayout(1, LoadState.Failed, "取消上传");
                    if (_isGoback)
                    {
                        Goback();
                    }
                    else
                    {
                        GoToStudent(_nextIndex);
                    }
                }
                return;
            }
            var param = (NotationParams)cmd.DeliveryParam;
            // The score is taken from the parameters that were sent, so it matches the value
            // chosen when the command was posted.
            _currentAnnotaion.Score = param.Score;
            // For numeric notation types 1 and 3 with a package attached, the version and guid
            // from the result model are written into the package and the entry, and the package is
            // saved.
            if ((param.NotationType == 1 || param.NotationType == 3) && _currentAnnotaion.AnswerPackage != null)
            {
                var model = (NotationScoreBackModel)cmd.Model;
                _currentAnnotaion.AnswerPackage.SetVersion((int)model.NotationVersion);
                _currentAnnotaion.AnswerFileVersion = model.NotationVersion;
                _currentAnnotaion.AnswerFileGuid = model.NotationGuid;
                _currentAnnotaion.AnswerPackage.Save();
            }
            ShowLoadStateLayout(1, LoadState.Success);
            // Success performs the navigation that GoNotationScore deferred.
            if (_isGoback)
            {
                Goback();
            }
            else
            {
                GoToStudent(_nextIndex);
            }
        }

        private bool ShowNotify(string msg)
        {
            // Blocking Yes/No prompt on the main window; only Yes returns true.
            if (MessageBox.Show(Application.Current.MainWindow, msg, "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }

        #endregion

        #endregion

        private void OnScoreItemClick(object sender, RoutedEventArgs e)
        {
            var item = (ScoreInfo)((Button)sender).Tag;
            if (item == null)
            {
                return;
            }
            var current = (TeacherAnnotaion)StudentListBox.SelectedItem;
            if (current == null)
            {
                return;
            }
            // Clicking the score that is already selected clears the selection, giving index -1.
            if (ScoreListBox.SelectedItem == null || item != ScoreListBox.SelectedItem)
            {
                ScoreListBox.SelectedItem = item;
            }
            else
            {
                ScoreListBox.SelectedItem = null;
            }

            int current2 = ScoreListBox.SelectedIndex;
            int score = current.Score;
            // The method stops if the selection equals the stored score. With stored 3 and 3
            // selected, clicking 4 selects 4 and continues; clicking 3 clears to -1 and also
            // continues.
            if (current2 == score)
            {
                return;
            }

            // With auto flip on, moving to the next row triggers the selection-changed handler,
            // which saves and sends the new score for the student just scored.
            if (AutoFlipCheckBox.IsChecked != true)
            {
                return;
            }
            int index = StudentListBox.SelectedIndex;
            // _count is the size of the list given to Config, so this index is the last row.
            if (index == _count - 1)
            {
                ToastMessage("当前已是最后一个学生");
            }
            else
            {
                StudentListBox.SelectedIndex = index + 1;
            }
        }

        #region Commands

        #region GetQuestionInfo

        private void PostNewQuestionInfosCommand(int questionId)
        {
            //防止服务端修改题结构,请求一题先获取题的详细信息
            var command = new CommandOfTestDetailsQuestionInfosOfMyClassInTeacher() { UriParam = questionId };
            command.NotifyResult += QuestionInfos_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void QuestionInfos_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }

                // The guid is kept for later lookups, and the question itself is fetched by a
                // download task with this control as sponsor, which ends in DownloadCompleted.
                var model = (QuestionDetailModel)cmd.Model;
                _questionGuid = model.Guid;
                var dradarelQuestionManager = App.CacheDradarelCourseManager().QuestionLibrary();
                if (dradarelQuestionManager == null)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }
                DradarelQuestionDownloadTask task = App.DownloadTaskManager().CreateQuestionTask(dradarelQuestionManager);
                // The file URL is the question-file root plus the model's file name; stage, grade
                // and subject ids are passed together with their display names.
                task.SetInfo(model.Guid, (int)model.Version, PublicBusiness.RootUrlListModel.QuestionFileUrl + model.FileName, model.Name, (int)model.InfoVersion,
                    model.SchoolStageId, model.GradeId, model.SubjectId,
                    PublicBusiness.GetStageName(model.SchoolStageId),
                    PublicBusiness.GetGradeName(model.GradeId),
                    PublicBusiness.GetSubjectName(model.SubjectId));
                var request = new DownloadRequest
                {
                    Sponsor = this,
                    Task = task
                };
                App.DownloadTaskManager().StartTask(request);
                ShowLoadStateLayout(0, LoadState.Loading, "获取试题信息");
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        #endregion

        #region GetNotationScoreInTeacher

        //获取批注分数信息
        private void PostNewGetNotationScoreInTeacherCommand(int courseId, int classId, int questionId, IList<int> studentIdList)
        {
            // The student ids travel as DeliveryParam, so a retry can copy them with the URI
            // parameters.
            var command = new CommandOfGetNotationScoreInTeacher
            {
                UriParam = new GetTeacherNotationParams { CourseId = courseId, ClassId = classId, QuestionId = questionId },
                DeliveryParam = studentIdList
            };
            PostNewGetNotationScoreInTeacherCommand(command);
        }

        private void PostNewGetNotationScoreInTeacherCommand(Command command)
        {
            // Builds a fresh command from the given command's parameters, so a failed command is
            // retried without reusing it.
            var cmd = new CommandOfGetNotationScoreInTeacher
            {
                UriParam = command.UriParam,
                DeliveryParam = command.DeliveryParam
            };
            cmd.NotifyResult += GetNotationScoreInTeacher_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetNotationScoreInTeacher_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                    // A failed query offers a retry; declining closes the view through Goback.
                    if (ShowNotify("获取批注打分信息失败.\r\n是否重新获取"))
                    {
                        PostNewGetNotationScoreInTeacherCommand(cmd);
                    }
                    else
                    {
                        Goback();
                    }
                    return;
                }
                //更新当前批注项
                var model = (IList<NotationModel>)cmd.Model;
                // Nested loops match each returned record to list entries by student id. Only the
                // first score of a record is used, and a record without scores keeps the entry's
                // score while the answer-file fields are still overwritten.
                foreach (NotationModel notationModel in model)
                {
                    foreach (TeacherAnnotaion item in _annotationAnswerList)
                    {
                        if (item.Id == notationModel.StudentId)
                        {
                            IList<NotationScoreModel> notationScoreList = notationModel.NotationScoreList;
                            if (notationScoreList != null && notationScoreList.Count > 0)
                            {
                                NotationScoreModel notationScore = notationScoreList[0];
                                item.Score = notationScore.Score;
                            }
                            item.AnswerFileGuid = notationModel.SubjectiveGuid;
                            item.AnswerFileUrl = notationModel.AnswerFile;
                            item.AnswerFileVersion = (int)notationModel.SubjectiveVersion;
                        }
                    }
                }
                // Opens the starting row from Config with _userSet cleared, so nothing is saved
                // for the earlier selection.
                _userSet = false;
                StudentListBox.SelectedIndex = _index;
                SelectStudent(_index);
                _userSet = true;
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        #endregion

        #endregion

        #region UI


        private void ShowTurnLeftRightButton(int index, bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }
            int count = StudentListBox.Items.Count;
            // Left is enabled for any row after the first, right for any valid row before the
            // last. With 5 students, row 0 gives left off and right on, and row 4 gives left on
            // and right off.
            HtmlChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, index > 0, index < count - 1 && count > 0 && index >= 0);
        }

        private void ToastMessage(string msg)
        {
            Toaster.Toast(msg);
        }

        private void EnableSwitchStudent(bool enbale)
        {
            StudentListBox.IsEnabled = enbale;
            BottonBarGrid.IsEnabled = enbale;
        }

        private void ShowContentLoadingWaiting(bool visible, bool? loading = null)
        {
            // The loading argument changes the indicator's layout state only when given, so hiding
            // with Success leaves that state unchanged.
            if (loading.HasValue)
            {
                ContentLoadingWaiting.SetLayoutState(loading.Value);
            }
            ContentLoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowHintGrid(bool visible)
        {
            LoadingPopup.IsOpen = visible;
        }

        private void ShowLoadStateLayout(int step, LoadState state, string msg = "")
        {
            // Loading locks the student list and bottom bar and shows the indicator and popup.
            // Failed unlocks them, keeps the indicator and closes the popup, and Success unlocks
            // and hides both. The two step branches map each state to the same settings.
            if (step == 0)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        EnableSwitchStudent(false);
                        ShowContentLoadingWaiting(true, true);
                        ShowHintGrid(true);
                        break;
                    case LoadState.Failed:
                        EnableSwitchStudent(true);
                        ShowContentLoadingWaiting(true, true);
                        ShowHintGrid(false);
                        break;
                    case LoadState.Success:
                        EnableSwitchStudent(true);
                        ShowContentLoadingWaiting(false);
                        ShowHintGrid(false);
                        break;
                }
            }
            else
            {
                switch (state)
                {
                    case LoadState.Loading:
                        EnableSwitchStudent(false);
                        ShowContentLoadingWaiting(true, true);
                        ShowHintGrid(true);
                        break;
                    case LoadState.Failed:
                        EnableSwitchStudent(true);
                        ShowContentLoadingWaiting(true, true);
                        ShowHintGrid(false);
                        break;
                    case LoadState.Success:
                        EnableSwitchStudent(true);
                        ShowContentLoadingWaiting(false);
                        ShowHintGrid(false);
                        break;
                }
            }
        }

        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            // The question is stored before the loaded check, so the frame-load handler can show
            // it later.
            _dradarelQuestion = dradarelQuestion;
            if (!loadedBrowser)
            {
                return;
            }
            if (dradarelQuestion == null)
            {
                return;
            }
            // The answer is shown only if the question allows it and the show-answer box is
            // checked.
            bool showAnswer = dradarelQuestion.IsShowCorrectAnswer() && ShowAnswerCheckBox.IsChecked == true;
            HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);

            string json = dradarelQuestion.GetRenderJson();

            // The current student id is passed as a string together with the render JSON.
            HtmlChromiumBrowserFunc.LoadQuestions(Chromium, json, _studentId.ToString());
            BrowserBarControl.Reset();
            ShowLoadStateLayout(0, LoadState.Success);
        }

        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }
            if (answerPackage == null)
            {
                return;
            }
            string json = answerPackage.Json();
            // Sends the package JSON to the browser along with the _canMark flag.
            HtmlChromiumBrowserFunc.LoadAnswer(Chromium, json, _canMark);
            ShowLoadStateLayout(0, LoadState.Success);
        }

        private void SetWriteLayer(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }

            if (dradarelQuestion == null)
            {
                return;
            }

            // Collects the number of every sub-question and asks the browser to add a teacher
            // layer for them; a question without sub-questions sends nothing.
            int subCount = dradarelQuestion.GetSubQuestionCount();
            var subIds = new List<int>();
            for (int i = 0; i < subCount; i++)
            {
                DradarelSubQuestionInfo info = dradarelQuestion.GetSubQuestionInfo(i);
                subIds.Add(info.no);
            }
            if (subIds.Count > 0)
            {
                HtmlChromiumBrowserFunc.SetTeacherLayer(Chromium, subIds);
            }

        }

        /// <summary>
        /// 换题（或者之前加载的题,框架中最后可能加载过）加载完成后,加载新的
        /// </summary>
        private void Chromium_FrameLoadEnd()
        {
            // The work is marshalled to the UI thread. It replays buttons, teacher mode, the title
            // setting, the stored question and package, and the write layer, passing true because
            // _loadedBrowser is set only at the end.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowTurnLeftRightButton(_index, true);
                HtmlChromiumBrowserFunc.SetModeTeacher(Chromium);
                HtmlChromiumBrowserFunc.ShowQuestionTeacherMark(Chromium);
                var manager = MarkingBrowserBarStateManager.Instance();
                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, manager.ShowTitle);
                LoadQuestionByBrowser(_dradarelQuestion, true);
                LoadAnswerPackageByBrowser(_currentAnnotaion?.AnswerPackage, true);
                if (_canMark)
                {
                    SetWriteLayer(_dradarelQuestion, true);
                }
                BrowserBarControl.SetLoadHtmlEnd(true);
                _loadedBrowser = true;
            }), null);
        }

        private void ShowTitleCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            // Title and answer settings are saved in the shared state manager, which Config reads
            // to restore the checkboxes, and they reach the browser only after it has loaded.
            MarkingBrowserBarStateManager.Instance().SaveShowTitle(true);
            if (_loadedBrowser)
            {
                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, true);
            }
            SetChromiumFocus();
        }

        private void ShowTitleCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            MarkingBrowserBarStateManager.Instance().SaveShowTitle(false);
            if (_loadedBrowser)
            {
                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, false);
            }
            SetChromiumFocus();
        }

        private void ShowAnswerCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            MarkingBrowserBarStateManager.Instance().SaveShowAnswer(true);
            if (_loadedBrowser)
            {
                // Checking the box still respects the question's own correct-answer flag, as
                // LoadQuestionByBrowser does.
                bool ret = _dradarelQuestion != null && _dradarelQuestion.IsShowCorrectAnswer();
                HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, ret);
            }
            SetChromiumFocus();
        }

        private void ShowAnswerCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            MarkingBrowserBarStateManager.Instance().SaveShowAnswer(false);
            if (_loadedBrowser)
            {
                HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, false);
            }
            SetChromiumFocus();
        }

        /// <summary>
        /// 在焦点置于Chromium控件的时候,点击Chromium外部控件，Chromium上面的TextBox再获取焦点，
        /// 搜狗输入法将不会紧跟Chromium控件
        /// </summary>
        private void SetChromiumFocus()
        {
            // Queued at background priority so it runs after the current input is handled; it then
            // focuses the browser's native window handle.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                    new Action(
                                        delegate
                                        {
                                            SystemNativeMethods.SetFocus(Chromium.Chromium.Handle);
                                        }));
        }

        #endregion

        private void SaveMarking(int index)
        {
            // Returns early with no row, no current student or no loaded browser, without marking
            // rights, or when no package is attached.
            if (index == -1 || _currentAnnotaion == null || !_loadedBrowser)
            {
                return;
            }
            if (!_canMark)
            {
                return;
            }
            DradarelAnswerPackage package = _currentAnnotaion.AnswerPackage;
            if (package == null)
            {
                return;
            }

            try
            {
                ShowLoadStateLayout(0, LoadState.Loading);
                // Input is blocked while the answer JSON is fetched synchronously from the
                // browser, and the catch block restores it as well.
                IsHitTestVisible = false;
                string json = HtmlChromiumBrowserFunc.SaveAnswer(Chromium);
                ShowLoadStateLayout(0, LoadState.Success);
                IsHitTestVisible = true;
                if (string.IsNullOrWhiteSpace(json))
                {
                    return;
                }
                var htmlResult = JsonConvert.DeserializeObject<HtmlResult<Object>>(json);
                if (!htmlResult.Success || htmlResult.Data == null)
                {
                    return;
                }
                // The data is re-serialized so the untyped object can be read as a list of
                // HtmlAnswerData.
                string data = JsonConvert.SerializeObject(htmlResult.Data);
                IList<HtmlAnswerData> datas = JsonConvert.DeserializeObject<IList<HtmlAnswerData>>(data);
                if (datas.Count <= 0 || datas[0].Items.Length == 0)
                {
                    return;
                }
                int userData = Convert.ToInt32(datas[0].UserData);
                // The first entry's UserData must equal the current student's id; otherwise
                // nothing is stored and the changed flag is left as it was.
                if (userData != _currentAnnotaion.Id)
                {
                    return;
                }
                //不是批注包
                if (!datas[0].IsMark())
                {
                    // The flag is cleared so that UploadNotaionAndScore will not upload this
                    // package.
                    _currentAnnotaion.MarkingPackageChanged = false;
                    return;
                }
                string data1 = JsonConvert.SerializeObject(htmlResult.Data);
                // The result of SetJson becomes the changed flag that decides whether the package
                // is zipped and uploaded; the whole data array is stored, not only the first
                // entry.
                _currentAnnotaion.MarkingPackageChanged = package.SetJson(data1);
                package.Save();
            }
            catch (Exception e)
            {
                ShowLoadStateLayout(0, LoadState.Failed);
                IsHitTestVisible = true;
                LogHelper.Write(e);
                ToastMessage("SaveMarking 异常");
            }
        }
    }

    /// <summary>
    /// Signature of CompleteAnnotation; changed is true once any notation update was posted during
    /// the session.
    /// </summary>
    public delegate void CompleteAnnotationEventHandle(bool changed);
}
