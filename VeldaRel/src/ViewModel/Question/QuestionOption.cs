using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 文字选项
    /// </summary>
    public class QuestionOption : ViewModelBase
    {
        private string _text;

        public string Text
        {
            get { return _text; }
            // Notifies the view, so text set from code shows up in a bound editor.
            set { _text = value; OnPropertyChanged(() => Text); }
        }
    }
}
