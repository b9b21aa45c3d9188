using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CoreLib.Threading;

namespace CoreLib.Threading
{
    /// <summary>
    /// Singleton is created on first <see cref="Instance"/> access.<para/>
    /// 
    /// Interact with <see cref="GetConsole"/>, <see cref="AddConsole(Thread)"/>,
    /// <see cref="CloseConsole"/>, <see cref="RemoveConsole(Thread)"/>.<para/>
    /// 
    /// <see cref="Open"/> loads the singleton without modifications.<para/>
    /// 
    /// <see cref="Shutdown"/> will close program if console was created.<para/>
    /// 
    /// <see cref="StackOrientation"/> and <see cref="InnerStackOrientation"/>
    /// are applied to stacks seperating consoles.
    /// </summary>
    public partial class MultiThreadConsole : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for PropertyChanged, kept separate so the add and remove accessors can
        /// be synchronized.
        /// </summary>
        private PropertyChangedEventHandler eventHandler;
        private List<ThreadConsole> consoles = new List<ThreadConsole>();
        private Orientation stackOrientation;
        private Orientation innerStackOrientation;

        /// <summary>
        /// Create new <see cref="MultiThreadConsole"/>.<para/>
        /// 
        /// Initializes component and creates new <see cref="ThreadConsole"/>.
        /// </summary>
        private MultiThreadConsole()
        {
            InitializeComponent();
            consoles.Add(new ThreadConsole());
        }

        /// <summary>
        /// Measures the stack and takes its rendered size.
        /// </summary>
        /// <param name="availableSize"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            stack.Measure(availableSize);
            return stack.RenderSize;
        }

        /// <summary>
        /// Event to watch changes via <see cref="NotifyPropertyChanged(string)"/>.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized instance accessors lock on this window, so handlers subscribed from
            // several threads are not lost.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { eventHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { eventHandler -= value; }
        }

        /// <summary>
        /// Provide name of changed property to notify.
        /// </summary>
        /// <param name="info">Name of changed property</param>
        private void NotifyPropertyChanged(string info) =>
            eventHandler?.Invoke(this, new PropertyChangedEventArgs(info));
        
        /// <summary>
        /// Orientation of stack panel containing <see cref="ThreadConsole"/> controls.
        /// </summary>
        public Orientation StackOrientation
        {
            get => stackOrientation;

            set
            {
                stackOrientation = value;
                // Raised on every assignment, including one that repeats the current value.
                NotifyPropertyChanged(nameof(StackOrientation));
            }
        }

        /// <summary>
        /// <see cref="ThreadConsole.Orientation"/> value for all <see cref="ThreadConsole"/>.
        /// </summary>
        public Orientation InnerStackOrientation
        {
            get => innerStackOrientation;

            set
            {
                // Consoles are only updated when the value actually changes, but the notification
                // below is still raised every time.
                if (innerStackOrientation != value)
                    consoles.ForEach(console => console.Orientation = value);

                innerStackOrientation = value;
                NotifyPropertyChanged(nameof(InnerStackOrientation));
            }
        }

        /// <summary>
        /// Adds new <see cref="ThreadConsole"/> tracking calling thread.<para/>
        /// 
        /// Calling <see cref="GetConsole"/> equals calling with no parameters.
        /// </summary>
        /// <returns></returns>
        public ThreadConsole AddThreadConsole() =>
            AddThreadConsole(Thread.CurrentThread);

        /// <summary>
        /// Adds new <see cref="ThreadConsole"/> tracking thread.
        /// </summary>
        /// <param name="thread">Thread to track</param>
        /// <returns>New console</returns>
        public ThreadConsole AddThreadConsole(Thread thread)
        {
            // The console is made and shown on the window's own thread, whichever thread calls.
            if (!Dispatcher.CheckAccess())
                return Dispatcher.Invoke(() => AddThreadConsole(thread));

            // A thread gets at most one console; a repeated add for the same thread returns null
            // rather than a second console, so callers must allow for null.
            if (consoles.Find(item => item.TrackingThread == thread) != null)
                return null;

            ThreadConsole newConsole = new ThreadConsole();
            newConsole.TrackingThread = thread;
            // Added to both the list and the panel; RemoveThreadConsole takes it out of both.
            consoles.Add(newConsole);
            stack.Children.Add(newConsole);
            return newConsole;
        }

        /// <summary>
        /// Remove console tracking calling thread.
        /// </summary>
        public void RemoveThreadConsole() =>
            RemoveThreadConsole(Thread.CurrentThread);

        /// <summary>
        /// Remove console tracking thread.
        /// </summary>
        /// <param name="thread">Thread tracking</param>
        public void RemoveThreadConsole(Thread thread)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => RemoveThreadConsole(thread));
                return;
            }
            ThreadConsole output = consoles.Find(item => item.TrackingThread == thread);
            // Mirrors AddThreadConsole by removing from the list and the panel alike.
            consoles.Remove(output);
            stack.Children.Remove(output);
        }

        /// <summary>
        /// Gives Open something to call so that reading Instance, and thereby creating the window,
        /// is its only effect.
        /// </summary>
        private void Nothing() { }

        //
        // ================================ STATICS ================================
        //

        private static object locker = new object();
        private static bool loaded = false;
        private static MultiThreadConsole instance;
        private static Application app;

        /// <summary>
        /// Multi thread console, singleton.<para/>
        /// 
        /// Gets and loads singleton.
        /// </summary>
        public static MultiThreadConsole Instance
        {
            get
            {
                lock (locker)
                {
                    if (!loaded)
                    {
                        // Set before the UI thread starts, so later calls never start a second
                        // thread even while the first is still starting up.
                        loaded = true;
                        // The window runs its own Application message loop on a dedicated thread,
                        // so callers keep running while it is open.
                        Thread start = new Thread(() =>
                        {
                            app = new Application();
                            instance = new MultiThreadConsole();
                            app.Run(instance);
                        });
                        // WPF requires a single-threaded apartment, and the state must be set
                        // before Start.
                        start.SetApartmentState(ApartmentState.STA);
                        start.Start();
                        // Run blocks for the window's lifetime, so this join normally ends on its
                        // 5000 ms timeout; instance is assigned before Run, so it is usually set
                        // by then.
                        start.Join(5000);
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// <see cref="StackOrientation"/> mask.
        /// </summary>
        public static Orientation Orientation
        {
            // Every static member goes through Instance, so whichever is used first creates the
            // window.
            get => Instance.StackOrientation;
            set => Instance.StackOrientation = value;
        }

        /// <summary>
        /// <see cref="InnerStackOrientation"/> mask.
        /// </summary>
        public static Orientation InnerOrientation
        {
            get => Instance.InnerStackOrientation;
            set => Instance.InnerStackOrientation = value;
        }

        /// <summary>
        /// <see cref="AddThreadConsole()"/> mask.
        /// </summary>
        /// <returns></returns>
        public static ThreadConsole GetConsole() => Instance.AddThreadConsole();

        /// <summary>
        /// <see cref="AddThreadConsole(Thread)"/> mask.
        /// </summary>
        /// <returns></returns>
        public static ThreadConsole AddConsole(Thread thread) => Instance.AddThreadConsole(thread);

        /// <summary>
        /// <see cref="RemoveThreadConsole()"/> mask.
        /// </summary>
        public static void CloseConsole() => Instance.RemoveThreadConsole();

        /// <summary>
        /// <see cref="RemoveThreadConsole(Thread)"/> mask.
        /// </summary>
        public static void RemoveConsole(Thread thread) => Instance.RemoveThreadConsole(thread);

        /// <summary>
        /// Invokes no action, but load console.
        /// </summary>
        public static void Open() =>
            Instance.Nothing();

        /// <summary>
        /// Shuts down program with console, on the console's own thread.
        /// </summary>
        public static void Shutdown() =>
            app?.Dispatcher.Invoke(() => app.Shutdown());
    }
}
