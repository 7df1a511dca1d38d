/*
 * Holds busy, activity-text and error state for view models and reports each change to bound
 * listeners through PropertyChanged; every property setter stores its value and then calls
 * OnPropertyChanged with its own name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ResourceManagement.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        #region Fields
        private bool _isBusy;
        private string _activityDescription;
        private bool _HasError;
        private string _ErrorMessage;
        #endregion
        #region Properties
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // The field is stored before notifying so handlers that read IsBusy see the new
                // value; the event fires on every assignment, even when the value is unchanged.
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));

            }
        }
        public string ActivityDescription
        {
            get { return _activityDescription; }
            set
            {
                _activityDescription = value;
               OnPropertyChanged(nameof(ActivityDescription));

            }
        }
        public bool HasError
        {
            get { return _HasError; }
            set
            {
                _HasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set
            {
                _ErrorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }
        #endregion

        #region Event Triggers
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When a setter calls this without an argument, CallerMemberName supplies that property's
        /// name; the ?. skips the call when no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
