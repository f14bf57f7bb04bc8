/*
 * A demo window driven by its command-line arguments. The first argument sets the gallery's folder
 * and is shown as text. The second is the target for the folder copy. Each button handler calls
 * one library feature and reports the result in a message box: message boxes, loading windows that
 * block or stay open, a folder copy dialog, and reporting and listing of LAN servers. Copy and LAN
 * errors are caught and shown rather than thrown.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ZalroLor;
using ZalroLor.Controls;
using ZalroLor.Dialogs;

namespace ZalroLorExample
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Kept for CopyFolder_Click, which needs both the folder and the copy target.
        /// </summary>
        private readonly string[] _args;

        // A child of a UserControl's content cannot carry a name of the window's scope.
        private ImageStore Gallery { get { return (ImageStore)wrapper.Content; } }

        public MainWindow(string[] args)
        {
            InitializeComponent();
            _args = args;
            // With no arguments, the gallery is given no folder.
            if (args.Length > 0)
            {
                Gallery.ImageDirectory = args[0];
                folderText.Text = args[0];
            }
        }

        private void ImageStore_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows how many images are selected after each change.
            selectedCount.Text = Gallery.ImagesSelected.Count.ToString();
        }

        private void MsgBox_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.Show(this, "Hello from the message box.", MessageBoxImage.Information);
        }

        private void ModalLoading_Click(object sender, RoutedEventArgs e)
        {
            // Two seconds of Thread.Sleep give the loading window something to wait on.
            LoadingWindows.ShowLoading(this, () => Thread.Sleep(2000), "Working");
        }

        private void Loading_Click(object sender, RoutedEventArgs e)
        {
            // The returned id is the only way to close this loading window later. The timer stops
            // on its first tick, so CloseLoading is called once, after two seconds.
            IntPtr id = LoadingWindows.ShowLoading(this, "Loading");
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (s, a) =>
            {
                timer.Stop();
                LoadingWindows.CloseLoading(id);
            };
            timer.Start();
        }

        private void CopyFolder_Click(object sender, RoutedEventArgs e)
        {
            // Both a source and a target argument are needed.
            if (_args.Length < 2)
            {
                MsgBox.Show(this, "Start with: ZalroLorExample.exe <image folder> <copy target>", MessageBoxImage.Exclamation);
                return;
            }
            try
            {
                var window = new RemoveFolderWindow(_args[0], _args[1]) { MoveOrCopy = false, Owner = this };
                // ShowDialog blocks until the dialog closes, so the counts below are read after
                // the copy has finished.
                window.ShowDialog();
                MsgBox.Show(this, string.Format("Copied: {0}, failed: {1}", window.CompleteFilePath.Count, window.ExceptionFilePath.Count));
            }
            catch (Exception ex)
            {
                // Errors from building or running the dialog are shown here instead of reaching
                // the dispatcher.
                MsgBox.Show(this, ex.Message, MessageBoxImage.Error);
            }
        }

        private void LanServers_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ipCollect = new IPCollect();
                // The list is fetched and shown whether or not reporting succeeded; the result is
                // only printed beside it.
                bool reported = ipCollect.IPReport();
                // Each server is shown as "name ip:port", one per line.
                var servers = ipCollect.GetComputerList().Select(c => c.ComputerName + " " + c.LANIP + ":" + c.LANPort);
                MsgBox.Show(this, "Reported: " + reported + Environment.NewLine + string.Join(Environment.NewLine, servers));
            }
            catch (Exception ex)
            {
                MsgBox.Show(this, ex.Message, MessageBoxImage.Error);
            }
        }
    }
}
