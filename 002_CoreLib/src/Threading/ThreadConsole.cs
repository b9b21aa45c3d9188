/*
 * Holds display settings and a tracked Thread for a WPF user control, raising PropertyChanged from
 * every setter so that bindings refresh. Setters notify even when the new value equals the old
 * one. Nothing here reads the thread or updates ThreadStatus by itself.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace CoreLib.Threading
{
    public class ThreadConsole : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name and does nothing when no handler is
        /// attached.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        private Thread trackingThread;
        /// <summary>
        /// The thread is only stored: assigning one raises the change notification but does not
        /// start, join or observe it.
        /// </summary>
        public Thread TrackingThread
        {
            get => trackingThread;
            set
            {
                trackingThread = value;
                NotifyPropertyChanged(nameof(TrackingThread));
            }
        }

        /// <summary>
        /// Starts horizontal, with all three Show flags on and ThreadStatus empty, until a binding
        /// or a caller sets them.
        /// </summary>
        private Orientation orientation = Orientation.Horizontal;
        public Orientation Orientation
        {
            get => orientation;
            set
            {
                orientation = value;
                NotifyPropertyChanged(nameof(Orientation));
            }
        }

        private bool showTitle = true;
        public bool ShowTitle
        {
            get => showTitle;
            set
            {
                showTitle = value;
                NotifyPropertyChanged(nameof(ShowTitle));
            }
        }

        private bool showStatus = true;
        public bool ShowStatus
        {
            get => showStatus;
            set
            {
                showStatus = value;
                NotifyPropertyChanged(nameof(ShowStatus));
            }
        }

        private bool showDetail = true;
        public bool ShowDetail
        {
            get => showDetail;
            set
            {
                showDetail = value;
                NotifyPropertyChanged(nameof(ShowDetail));
            }
        }

        private string threadStatus = "";
        public string ThreadStatus
        {
            get => threadStatus;
            set
            {
                threadStatus = value;
                NotifyPropertyChanged(nameof(ThreadStatus));
            }
        }
    }
}
