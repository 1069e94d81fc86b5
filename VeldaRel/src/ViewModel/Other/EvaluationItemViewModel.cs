/*
 * Bindable score for one evaluation type, used both for average scores and for the per-type scores
 * of a single record.
 */
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Other
{
    public class EvaluationItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Score and TypeName raise change notifications; Id is a plain field that raises none.
        /// </summary>
        private double _scroce;
        private string _typeName = string.Empty;
        public int Id;

        public string TypeName
        {
            get { return _typeName; }
            set
            {
                _typeName = value;
                OnPropertyChanged(() => TypeName);
            }
        }

        public double Score
        {
            get { return _scroce; }
            set
            {
                _scroce = value;
                OnPropertyChanged(() => Score);
            }
        }
    }
}
