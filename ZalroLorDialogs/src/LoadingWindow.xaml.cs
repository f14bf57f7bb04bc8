using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZalroLor.Dialogs
{
    /// <summary>
    /// LoadingWindow.xaml 的交互逻辑
    /// </summary>
    partial class LoadingWindow : Window
    {
        public LoadingWindow()
        {
            InitializeComponent();

            LoadText = string.Empty;
        }

        public string LoadText { get; set; }

        DispatcherTimer _timer = new DispatcherTimer();

        public Action Callback { get; set; }

        /// <summary>
        /// What the callback threw, or null; ShowLoading throws it again once the window closes.
        /// </summary>
        public Exception CallbackError { get; private set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this._timer = new DispatcherTimer();
            this._timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            this._timer.Tick += new EventHandler(Timer_Tick);
            this._timer.Start();
            this.mainText.Text = this.LoadText;

            if(this.Callback!=null)
            {
                // The callback runs on a thread-pool thread, so it must not touch this window's
                // controls directly.
                this.Callback.BeginInvoke(OnComplete, null);
            }
        }

        /// <summary>
        /// Called on the pool thread when the callback finishes, even if it threw, so closing has
        /// to be marshalled to the UI thread. EndInvoke hands on what the callback threw.
        /// </summary>
        void OnComplete(IAsyncResult ar)
        {
            try
            {
                this.Callback.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                this.CallbackError = ex;
            }
            this.Dispatcher.Invoke(new Action(() => {
                this.Close();

            }));

        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this._timer.Stop();
        }

        int count = 1;
        /// <summary>
        /// The dot count shows 1 to 6 on the first round, then 0 to 6 on later rounds, one step
        /// every 500 ms.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (count > 6)
            {
                count = 0;
            }
            this.mainText.Text = LoadText + new string('.', count++);
        }


    }
}
