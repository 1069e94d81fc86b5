/*
 * Holds one wrong-answer entry for binding: course name and id, question id, an answer time kept
 * as a string, an index and a string Guid. Each setter stores the new value and then raises a
 * change notification through the Telerik ViewModelBase, so bound views refresh on every
 * assignment, including one that repeats the current value.
 */
using System.Linq.Expressions;
using Telerik.Windows.Controls;

namespace VeldaRel.Business.ViewModel
{
    /// <summary>
    /// 错题内容
    /// </summary>
    public class Mistake : ViewModelBase
    {
        private string _courseName;
        /// <summary>
        /// 课程名称
        /// </summary>
        public string CourseName
        {
            get { return _courseName; }
            set
            {
                _courseName = value;
                // The lambda names the property by expression instead of by a string literal, so
                // renaming the property keeps the notification correct.
                OnPropertyChanged(() => CourseName);
            }
        }


        private string _guid;
        /// <summary>
        /// 文件名
        /// </summary>
        public string Guid
        {
            get { return _guid; }
            set
            {
                _guid = value;
                OnPropertyChanged(() => Guid);
            }
        }

        /// <summary>
        /// The answer time is stored and passed on as text; no parsing or format check happens
        /// here.
        /// </summary>
        private string _answerTime;
        /// <summary>
        /// 答题时间
        /// </summary>
        public string AnswerTime
        {
            get { return _answerTime; }
            set
            {
                _answerTime = value;
                OnPropertyChanged(() => AnswerTime);
            }
        }

        private int _index;
        /// <summary>
        /// 错题序号
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                OnPropertyChanged(() => Index);
            }
        }

        private int _courseId;
        /// <summary>
        /// 课程Id
        /// </summary>
        public int CourseId
        {
            get { return _courseId; }
            set
            {
                _courseId = value;
                OnPropertyChanged(() => CourseId);
            }
        }

        private int _questionId;
        /// <summary>
        /// 问题Id
        /// </summary>
        public int QuestionId
        {
            get { return _questionId; }
            set
            {
                _questionId = value;
                OnPropertyChanged(() => QuestionId);
            }
        }
    }
}   
