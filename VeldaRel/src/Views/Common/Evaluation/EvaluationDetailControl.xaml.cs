/*
 * Gives one course's record view a host: Config passes the course id to RecordControl, and any
 * listener can subscribe to Complete, which OnComplete raises.
 */
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Views.Common.Notice;

namespace VeldaRel.Views.Common.Evaluation
{
    /// <summary>
    /// 评价详情页
    /// </summary>
    public partial class EvaluationDetailControl
    {
        public EvaluationDetailControl()
        {
            InitializeComponent();

        }


        public void Config(int courseId)
        {
            RecordControl.Config(courseId);
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            Complete?.Invoke();
        }
    }
}
