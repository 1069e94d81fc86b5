/*
 * Question-upload counterpart of the course publishing types: the stages an upload runs through,
 * its outcome, a per-stage contract run on a QuestionUploader, and callbacks for completion and a
 * guid notification.
 */
using System;

namespace VeldaRel.Business.QuestionUpload
{
    public enum QuestionUploadState
    {
        /// <summary>
        /// Implicit values: CheckInfo is 0 and Compeleted is 4.
        /// </summary>
        CheckInfo,//检查发布信息中
        UploadQuestion,//上传题目
        AddQuestion,//添加问题（上传题目）
        AddQuestionInfo,//添加问题信息（上传题目）        
        Compeleted,//完成
    }

    public enum UploadQuestionResultType
    {
        Failed,
        Successed,
        Cancel
    }

    public interface IQuestionUploaderState
    {
        void Do(QuestionUploader uploader);
        QuestionUploadState Status { get; }
        double Progress { get; }
        string Step { get; }
    }

    public delegate void UploadQuestionCompletedEventHandle(UploadQuestionResultType result,string errorMessage);
    public delegate void MoveOneFromAssociatePlaceNotifyEventHandle(string guid);
}
