/*
 * Submits a student's answers for one class course. It first uploads each question's answer
 * package one at a time, then posts all answers in one request, and finally writes the returned
 * versions back to the packages. _putIndex walks the question list across asynchronous callbacks.
 * UploadAllAnswerPackage loops until it meets a package that needs uploading, posts it and
 * returns, and the upload callback advances the index and re-enters the loop.
 * _answerPackageUploadRecordInfos maps a package Guid to its uploaded URL, so questions sharing a
 * package reuse one upload. UploadResult reports Suc or Failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Log;

namespace VeldaRel.Business.Upload
{
    
    /// <summary>
    /// 学生作答上传
    /// </summary>
    public class StudentAnswerUploader
    {
        #region define and ctor 
        /// <summary>
        /// List handed to SubmitStudentAnswer; the AnswerPic of its items is set in place during
        /// the upload.
        /// </summary>
        private IList<StudentQuestionModel> _questionList;
        /// <summary>
        /// Index of the next question to process; it advances only once that question's package, if
        /// any, has a URL.
        /// </summary>
        private int _putIndex;
        private readonly int _classId;
        private readonly int _courseId;
        private int _duration;
        /// <summary>
        /// Guid to URL of the packages uploaded during the current submission; it is cleared on
        /// each submit.
        /// </summary>
        private readonly Dictionary<string, string> _answerPackageUploadRecordInfos = new Dictionary<string, string>();

        public StudentAnswerUploader(int classId, int courseId)
        {
            _classId = classId;
            _courseId = courseId;
        }

        public event Action<UploadAnswerResultType, string> UploadResult;
        protected virtual void OnUploadResult(UploadAnswerResultType suc, string error)
        {
            UploadResult?.Invoke(suc, error);
        }
        #endregion

        /// <summary>
        /// 提交学生作答信息
        /// </summary>
        /// <param name="list"></param>
        /// <param name="duration"></param>
        public  void SubmitStudentAnswer(IList<StudentQuestionModel> list, int duration)
        {
            // Per-submission state is reset before starting, so each submit begins at the first
            // question with no remembered uploads.
            _duration = duration;
            _answerPackageUploadRecordInfos.Clear();
            _putIndex = 0;
            _questionList = list;
            UploadAllAnswerPackage();
        }

        /// <summary>
        /// 上传所有作答批注包
        /// </summary>
        private void UploadAllAnswerPackage()
        {
            // Example: three questions, with packages on the first and third. Index 0 posts its
            // package and returns, and the callback moves to 1. Question 2 has no package, so the
            // index moves to 2. Question 3 posts and returns. After its callback the index is 3,
            // the loop ends and the answers are posted.
            while (_putIndex < _questionList.Count)
            {
                var temp = _questionList[_putIndex];
                if (temp.AnswerPackage != null)
                {
                    var answerPic = GetSourceUrlfileByAnswerpackageGuid(temp.AnswerPackage.Guid());
                    // An empty URL means this package was not uploaded in the current submission.
                    // The method posts it and returns, and the loop resumes from the upload
                    // callback.
                    if (string.IsNullOrWhiteSpace(answerPic))
                    {
                        PostUploadAnswerPackageCommand(temp.AnswerPackage.ZipFile());
                        return;
                    }
                    temp.AnswerPic = answerPic;
                    _putIndex++;
                }
                else _putIndex++;
            }

            // Every question is sent, including those without a package, which get an empty
            // SubjectiveGuid. ListenListStr is sent only for Listen questions.
            var param= _questionList.Select(t=>new StudentAnswerModel {
                    QuestionId = t.QuestionId,
                    Answer = t.Answer,
                    AnswerPic = t.AnswerPic,
                    SubjectiveGuid = t.AnswerPackage!=null?t.AnswerPackage.Guid():string.Empty,
                    ListenListStr = (t.QuestionType == QuestionType.Listen? t.ListenListStr : string.Empty)
                }).ToList();

            PostPutInSutdentAnswerCommand(_classId, _courseId,  _duration,param);
        }

        #region 作答包上传
        private void PostUploadAnswerPackageCommand(string path)
        {
            var cmd = new CommandOfUploadAnswerpackage { DeliveryParam = path };
            cmd.NotifyResult += UploadAnswerPackage_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void UploadAnswerPackage_NotifyResult(Command cmd)
        {
            // A failed package upload ends the whole submission: there is no retry and the answers
            // are not posted.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadResult(UploadAnswerResultType.Failed, cmd.GetErrorMessage());
            }
            else
            {
                var model = (UploadCourseModel)cmd.Model;
                // _putIndex still points at the question whose package was posted, because nothing
                // advances it while the upload is pending.
                _questionList[_putIndex].AnswerPic = model.SourceFileUrl;
                var guid = _questionList[_putIndex].AnswerPackage.Guid();
                // Recorded so later questions with the same package Guid reuse this URL instead of
                // uploading again.
                _answerPackageUploadRecordInfos.Add(guid,model.SourceFileUrl);
                _putIndex++;
                UploadAllAnswerPackage();
            }
        }
        #endregion

        #region 提交学生作答
        private void PostPutInSutdentAnswerCommand(int classId, int courseId, int duration,List<StudentAnswerModel> param)
        {
            var cmd = new CommandOfPutInSutdentAnswer
            {
                UriParam = new PutInSutdentQuestionParam
                {
                    ClassId = classId,
                    CourseId = courseId,
                    Duration = duration,
                    StudentId = UserConfigInfos.Instance().Id
                },
                DeliveryParam = param
            };
            cmd.NotifyResult += PostPutInSutdentAnswer_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void PostPutInSutdentAnswer_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnUploadResult(UploadAnswerResultType.Failed, cmd.GetErrorMessage());
            }
            else
            {
                // The as cast yields null when the model is not that list type; the version update
                // then does nothing, and success is still reported.
                var dataArray= cmd.Model as IList<StudentAnswersBackModel>;
                UpdateAnswerPackageVersion(dataArray);
                OnUploadResult(UploadAnswerResultType.Suc, string.Empty);
            }
        }

        #endregion



        #region 私有方法
        /// <summary>
        /// 批注包上传成功后更新数据源数据批注的版本号
        /// </summary>
        /// <param name="list"></param>
        private void UpdateAnswerPackageVersion(IList<StudentAnswersBackModel> list)
        {
            // For each returned entry, every question with the same QuestionId that has a package
            // gets that entry's version, cast to int.
            if (list == null)
                return;
            foreach (var temp in list)
            {
                foreach (var item in _questionList)
                {
                    if (temp.QuestionId != item.QuestionId) continue;
                    item.AnswerPackage?.SetVersion((int)temp.SubjectiveVersion);
                }
            }
        }
        /// <summary>
        /// 获取批注包对应的批注Url
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        private string GetSourceUrlfileByAnswerpackageGuid(string guid)
        {
            // Returns the recorded URL, or an empty string when the Guid is absent. Any exception,
            // such as the one Dictionary throws for a null key, is logged and also gives an empty
            // string, which makes the caller upload the package.
            try
            {
                if (_answerPackageUploadRecordInfos.ContainsKey(guid))
                {
                    var sourceUrl = _answerPackageUploadRecordInfos[guid];
                    return sourceUrl;
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
                return string.Empty;
            }
        }
        #endregion
    }
}
