using System.ComponentModel;

namespace CoreLib.Collections
{
    /// <summary>
    /// Provides a basic implementation that wraps OnPropertyChanged, and provides the PropertyChanged.
    /// </summary>
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read twice, so a listener removed between the check and the call can
        /// still race.
        /// </summary>
        public void OnPropertyChanged(string value)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(value));
        }
    }
}
