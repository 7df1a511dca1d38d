/*
 * Holds one notification row for display as plain text fields, plus three image-source strings for
 * the row's update, detail and history buttons. Only the image sources raise PropertyChanged, so a
 * bound view refreshes when one of them changes but not when a text field is reassigned after
 * binding.
 */
using System.ComponentModel;

namespace ResourceManagement.Model
{
    public class NotificationOnScreen : INotifyPropertyChanged
    {
        public string Id { get; set; }
        public string EventName { get; set; }
        public string NotificationTypeName { get; set; }
        public string BroadcastStatusName { get; set; }
        public string NotificationLastUpdatedOn { get; set; }
        public string NotificationMessage { get; set; }
        public string NotificationTitle { get; set; }
        public string NotificationCategoryName { get; set; }

        #region Properties related to buttons/check-box images on screen

        private string _updateImageSource;
        public string UpdateImageSource
        {
            get
            {
                return _updateImageSource;
            }
            set
            {
                // Assigning the same string again returns early, so no change event fires and the
                // bound image is not reloaded.
                if (_updateImageSource == value)
                {
                    return;
                }
                _updateImageSource = value;
                OnPropertyChanged("UpdateImageSource");
            }
        }

        private string _detailImageSource;
        public string DetailImageSource
        {
            get
            {
                return _detailImageSource;
            }
            set
            {
                if (_detailImageSource == value)
                {
                    return;
                }
                _detailImageSource = value;
                OnPropertyChanged("DetailImageSource");
            }
        }

        private string _historyImageSource;
        public string HistoryImageSource
        {
            get
            {
                return _historyImageSource;
            }
            set
            {
                if (_historyImageSource == value)
                {
                    return;
                }
                _historyImageSource = value;
                OnPropertyChanged("HistoryImageSource");
            }
        }

        #endregion

        #region PropertyChanged Handler

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so code outside the class can raise a change notification for any property name,
        /// including the text fields that raise none themselves. Does nothing when no handler is
        /// attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
