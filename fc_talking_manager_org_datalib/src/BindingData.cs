using System.ComponentModel;

namespace fc_talking_manager_org_datalib
{
    public class BindingData : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty string rather than null, so a binding reads "" before the first set.
        /// </summary>
        private string _curNickName = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public string CurNickName
        {
            get { return _curNickName; }
            set
            {
                _curNickName = value;
                // Raised on every set, even when the value does not change. The name passed must
                // match the property name, or bindings will not refresh.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CurNickName"));
                }
            }
        }
    }
}
