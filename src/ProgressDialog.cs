/*
 * Runs one action in the background while a window shows its progress. Initialize starts a
 * BackgroundWorker whose DoWork runs the action on a task and waits for it; when that ends, the
 * completion handler records any exception and closes the window. The action reports through
 * progressListener, whose change events are carried to the UI thread and applied to the bar and
 * labels.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace NiconicoIDExtractor
{
    public partial class ProgressDialog
    {
        private const int GetWindowLongStyle = -16;
        private const int WindowStyleSystemMenu = 0x80000;

        // 上の定数を引数として動かす WindowLong 関数
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private readonly BackgroundWorker worker = new BackgroundWorker();
        private readonly CancellationTokenSource cancelToken = new();
        public bool IsCanceled { get; set; }
        /// <summary>
        /// The exception the action threw, or null when the work ended without one.
        /// </summary>
        public Exception Error { get; private set; }
        private Action action;
        internal ProgressListener progressListener;

        public ProgressDialog()
        {
            InitializeComponent();

            progressListener = new ProgressListener();
            progressListener.PropertyChanged += PropertyChangedEvent;

            // Only the status differs from the listener's defaults, so it alone raises a change
            // event here; the bar's minimum and maximum keep the values the window starts with.
            progressListener.ProgressMin = 0;
            progressListener.ProgressMax = 100;
            progressListener.ProgressCurrent = 0;
            progressListener.ProgressStatus = "Initializing...";
            progressListener.ProgressPercent = "0%";
        }
        /// <summary>
        /// Call once: each call adds the handlers again, and RunWorkerAsync throws while the worker
        /// is still busy.
        /// </summary>
        public void Initialize(Action action)
        {
            this.action = action;
            worker.DoWork += DoWork;
            worker.RunWorkerCompleted += RunWorkerCompleted;
            worker.RunWorkerAsync();
        }
        protected override void OnSourceInitialized(EventArgs eventArgs)
        {
            base.OnSourceInitialized(eventArgs);

            // The window handle exists from this point on; clearing the system menu style bit
            // removes the title bar menu and its close button.
            var hwnd = new WindowInteropHelper(this).Handle;
            var windowStyle = GetWindowLong(hwnd, GetWindowLongStyle);
            windowStyle &= ~WindowStyleSystemMenu;
            SetWindowLong(hwnd, GetWindowLongStyle, windowStyle);
        }

        private void DoWork(object sender, DoWorkEventArgs eventArgs)
        {
            if (action != null)
            {
                // Waiting on the task makes an exception from the action rethrow here wrapped in
                // an AggregateException, which the worker hands to RunWorkerCompleted.
                var work = Task.Factory.StartNew(obj =>
                {
                    this.action();
                }, cancelToken);
                work.Wait();
            }
        }

        /// <summary>
        /// Runs back on the UI thread once the action finishes, whether it failed or not; a
        /// failure is kept in Error for the caller.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Error = e.Error;
            Close();
        }
        private void Cancel_Click(object sender, EventArgs eventArgs)
        {
            Cancel();
        }
        /// <summary>
        /// Cancels the token source and sets IsCanceled; the running action is not stopped here and
        /// can check IsCanceled.
        /// </summary>
        public void Cancel()
        {
            cancelToken.Cancel();
            IsCanceled = true;
        }
        public void PropertyChangedEvent(object sender, PropertyChangedEventArgs e)
        {
            // Invoke runs synchronously on the UI thread, so a setter called by the worker waits
            // until the control has been updated; a property name outside these five throws.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                switch (e.PropertyName)
                {
                    case "ProgressMin":
                        progressBar.Minimum = progressListener.ProgressMin;
                        break;

                    case "ProgressMax":
                        progressBar.Maximum = progressListener.ProgressMax;
                        break;

                    case "ProgressStatus":
                        statusLabel.Content = progressListener.ProgressStatus;
                        break;

                    case "ProgressPercent":
                        percentTextBlock.Text = progressListener.ProgressPercent;
                        break;

                    case "ProgressCurrent":
                        progressBar.Value = progressListener.ProgressCurrent;
                        break;
                    default:
                        throw new Exception();
                }
            }));
        }
    }
}
