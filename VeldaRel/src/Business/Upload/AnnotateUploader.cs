/*
 * Uploads a teacher's marking of one student answer, which is a score and, when the marking
 * package was edited, the zipped package itself. Upload picks one path. If the package changed, it
 * posts the zip file first and, on success, posts the notation record carrying the returned file
 * URL. If only the score differs, it posts the notation record alone. Otherwise it reports NoDone.
 * Each request runs as a command through BusinessCommandManager and continues in its NotifyResult
 * callback, so the fields set by Upload carry state across that asynchronous chain. On a failed
 * request the user is asked whether to retry; declining raises UploadResult with Failed.
 */
using System;
using System.IO;
using System.Windows;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Views.Common;
using VeldaRel.Views.Common.Upload;
using VeldaRel.Views.Common.Whiteboard;
using VeldaRel.Business.Http;
using VeldaRel.Common.Config;
using VeldaRel.Log;
using VeldaRel.Views.Teacher.MyClass.Course;
using VeldaRel.ViewModel.Answer;

namespace VeldaRel.Business.Upload
{
    using Bridger;
    
    //批注上传
    public class AnnotateUploader
    {
        /// <summary>
        /// Suc after the notation record is saved, Failed on a missing package or a declined retry,
        /// NoDone when there was nothing to send or no annotation was given.
        /// </summary>
        public enum UploadResultType
        { Suc, Failed, NoDone }

        /// <summary>
        /// Annotation being uploaded; replaced by each Upload call and updated in place only after
        /// the server confirms the notation.
        /// </summary>
        private TeacherAnnotation _currentAnnotaion;
        /// <summary>
        /// Score requested by the latest Upload; compared with the annotation's stored Score to
        /// tell whether the score changed, and written back to it only on success.
        /// </summary>
        private int _score;
        /// <summary>
        /// Which parts the last notation request carried; read in the success callback to decide
        /// whether package version data must be written back.
        /// </summary>
        private NotationType _type;
        private int _classId;
        private int _courseId;
        private int _questionId;

        /// <summary>
        /// Raised once per Upload outcome with a user-facing message, which is empty for NoDone.
        /// </summary>
        public event Action<UploadResultType, string> UploadResult;
        protected virtual void OnUploadResult(UploadResultType obj, string msg)
        {
            UploadResult?.Invoke(obj, msg);
        }

        public AnnotateUploader(int classId, int courseId, int questionId)
        {
            _classId = classId;
            _courseId = courseId;
            _questionId = questionId;
        }

        /// <summary>
        /// The annotation and score are stored in fields before any check, because the command
        /// callbacks read them later rather than receiving them as arguments.
        /// </summary>
        public void Upload(int score, TeacherAnnotation current)
        {
            _score = score;
            _currentAnnotaion = current;
            if (current == null)//分数未加载,无可上传
            {
                OnUploadResult(UploadResultType.NoDone, string.Empty);
                return;
            }
            // A package change takes precedence over a score change; a changed score is still
            // sent, as type Both, after the file upload succeeds.
            if (current.MarkingPackageChanged)//批注包修改过,先上传批注包
            {
                if (current?.AnswerPackage == null)
                {
                    OnUploadResult(UploadResultType.Failed, "上传批注包失败,批注包为空。");
                }
                else
                {
                    // ZipFile yields a path, and the file must exist on disk before it is posted;
                    // otherwise Failed is raised and nothing is sent.
                    var zip = current.AnswerPackage.ZipFile();
                    if (!File.Exists(zip))
                    {
                        OnUploadResult(UploadResultType.Failed, "上传批注包失败,找不到批注包文件。");
                    }
                    else
                    {
                        PostNewUploadMarkingPackage(zip);
                        LogHelper.Write($"PostNewUploadMarkingPackage Zip:{zip}");
                    }
                }
            }
            else if (!(_currentAnnotaion.Score == score))//分数变了,单独更新打分
            {
                PostNewAddOrUpdateTeacherNotation(NotationType.Score, current, score);
            }
            else
                OnUploadResult(UploadResultType.NoDone, string.Empty);
        }

        //上传批注文件
        private void PostNewUploadMarkingPackage(string path)
        {
            // The path is kept in DeliveryParam so a retry from the callback can resend the same
            // file.
            var cmd = new CommandOfUploadNotationFile { DeliveryParam = path };
            cmd.NotifyResult += UploadNotationFile_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        /// <summary>
        /// On success the server's SourceFileUrl is stored in AnswerFileUrl before the notation
        /// request, because that request copies AnswerFileUrl into NotationUrl. The type is
        /// Notation when the score is unchanged and Both when it differs.
        /// </summary>
        private void UploadNotationFile_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                if (ShowNotify(cmd.GetErrorMessage() + "\n是否重新发起上传？"))
                {
                    // A retry builds a new command and goes through the same callback again, so
                    // the user can retry repeatedly until they decline.
                    PostNewUploadMarkingPackage((string)cmd.DeliveryParam);
                }
                else
                {
                    OnUploadResult(UploadResultType.Failed, "上传批注包文件失败。");
                }
            }
            else
            {
                var model = (UploadCourseModel)cmd.Model;
                _currentAnnotaion.AnswerFileUrl = model.SourceFileUrl;
                PostNewAddOrUpdateTeacherNotation(_currentAnnotaion.Score == _score ? NotationType.Notation : NotationType.Both, _currentAnnotaion, _score);//批注包上传后,再更新教师批注.
            }
        }

        //更新打分信息
        private void PostNewAddOrUpdateTeacherNotation(NotationType type, TeacherAnnotation annotaion, int score)
        {
            // The type is remembered for the success callback. The ids come from the constructor,
            // the annotation's Id is sent as the student, and the signed-in user is sent as the
            // teacher.
            _type = type;
            var param = new NotationParams
            {
                NotationType = (int)type,
                ClassId = _classId,
                CourseId = _courseId,
                QuestionId = _questionId,
                StudentId = annotaion.Id,
                TeacherId = UserConfigInfos.Instance().Id,
                Score = score
            };
            // The package URL and Guid are added only when the annotation has a package; a
            // score-only update without one leaves them unset.
            var pack = annotaion.AnswerPackage;
            if (pack != null)
            {
                param.NotationUrl = annotaion.AnswerFileUrl;
                param.NotationGuid = pack.Guid();
            }
            PostNewAddOrUpdateTeacherNotation(param);
        }
        /// <summary>
        /// Shared by the first send and by retries, which resend the exact parameters kept in the
        /// failed command's DeliveryParam.
        /// </summary>
        private void PostNewAddOrUpdateTeacherNotation(NotationParams param)
        {
            var cmd = new CommandOfAddOrUpdateTeacherNotation
            {
                DeliveryParam = param
            };
            cmd.NotifyResult += AddOrUpdateTeacherNotation_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void AddOrUpdateTeacherNotation_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                if (ShowNotify(cmd.GetErrorMessage() + "\n是否重新发起上传？"))
                {
                    PostNewAddOrUpdateTeacherNotation((NotationParams)cmd.DeliveryParam);
                }
                else
                {
                    OnUploadResult(UploadResultType.Failed, "更新打分信息失败。");
                }
            }
            else
            {
                // Local state changes only after the server confirms. A failed or declined attempt
                // leaves the old Score in place, so the next Upload still sees the difference.
                _currentAnnotaion.Score = _score;
                if (_type == NotationType.Notation || _type == NotationType.Both)
                {
                    if (_currentAnnotaion.AnswerPackage != null)
                    {
                        var model = (NotationScoreBackModel)cmd.Model;
                        // The server-assigned NotationVersion is applied to both the package and
                        // the annotation, and the package is saved, so the local copy carries the
                        // version the server recorded.
                        _currentAnnotaion.AnswerPackage.SetVersion((int)model.NotationVersion);
                        _currentAnnotaion.AnswerFileVersion = model.NotationVersion;
                        _currentAnnotaion.AnswerFileGuid = model.NotationGuid;
                        _currentAnnotaion.AnswerPackage.Save();
                    }
                }
                // Cleared after success so the next Upload does not resend the package unless it
                // is edited again.
                _currentAnnotaion.MarkingPackageChanged = false;
                OnUploadResult(UploadResultType.Suc, "更新打分信息成功。");//批注上传成功
            }
        }
        #region Help
        /// <summary>
        /// Shows a modal Yes/No box owned by the main window and blocks the callback until the user
        /// answers; the result is true only for Yes.
        /// </summary>
        private bool ShowNotify(string msg)
        {
            var result = MessageBox.Show(Application.Current.MainWindow, msg, "提示", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
                return true;
            return false;
        }
        #endregion
    }
}
