/*
 * Offers two ways to show a LoadingWindow over an optional owner. The callback form runs the work
 * on a pool thread inside the window and blocks the caller in a modal loop until the window closes
 * itself. It then rethrows any exception from the work with its original stack. The handle form
 * shows the window modelessly and returns the window's position in a static list as an IntPtr.
 * CloseLoading later turns that value back into an index to close the window, and the caller is
 * responsible for pairing the two calls.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace ZalroLor.Dialogs
{
    /// <summary>
    /// 加载窗口类
    /// </summary>
    public sealed class LoadingWindows
    {
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);  

        private const int WM_CLOSE = 0x0010;
        private const int WM_QUIT = 0x0012;

        /// <summary>
        /// Blocks in ShowDialog until the callback finishes on a pool thread and the window closes
        /// itself, then throws what the callback threw.
        /// </summary>
        public static void ShowLoading(Window owner, Action callback, string loadText = "加载中")
        {
            var loadingWindow = new LoadingWindow();
            loadingWindow.Callback = callback;
            if (WindowMethods.IsValidWindow(owner))
            {
                loadingWindow.Owner = owner;
                // Set before showing, since the start location is read when the window is placed.
                loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
           
            loadingWindow.LoadText = loadText;
            loadingWindow.ShowDialog();
            if (loadingWindow.CallbackError != null)
            {
                ExceptionDispatchInfo.Capture(loadingWindow.CallbackError).Throw();
            }
        }

        private static List<LoadingInfo> listLoadingInfo = new List<LoadingInfo>();

        class LoadingInfo
        {
            public Window LoadingWindow { get; set; }
            public IntPtr LoadingHwnd { get; set; }
        }


        public static IntPtr ShowLoading(Window owner, string loadText = "加载中")
        {
            var loadingInfo = new LoadingInfo();
            loadingInfo.LoadingWindow = new LoadingWindow()
            {
                LoadText = loadText
            };
            if (WindowMethods.IsValidWindow(owner))
            {
                loadingInfo.LoadingWindow.Owner = owner;
                loadingInfo.LoadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            loadingInfo.LoadingWindow.Show();

            // The handle is read after Show, since the window's HwndSource exists only once it has
            // been shown.
            loadingInfo.LoadingHwnd = ((HwndSource)PresentationSource.FromVisual(loadingInfo.LoadingWindow)).Handle;
            // Entries are never removed, so earlier indexes stay valid; a closed window's entry lets
            // go of the window.
            loadingInfo.LoadingWindow.Closed += (s, e) => loadingInfo.LoadingWindow = null;
            listLoadingInfo.Add(loadingInfo);

            Thread.Sleep(100);

            // The returned IntPtr is just the list index and not a window handle, e.g. the third
            // window shown returns 2.
            return new IntPtr(listLoadingInfo.IndexOf(loadingInfo));
           
        }

        public static void CloseLoading(IntPtr identifiler)
        {
            try
            {
                int index = (int)identifiler;

                // An index outside the list throws from ElementAt and is reported in a message
                // box. A closed window's entry is null, so closing the same index twice does
                // nothing.
                listLoadingInfo.ElementAt(index).LoadingWindow?.Close();
            }
            catch(Exception ex)
            {
                MsgBox.Show(null, ex.Message);
            }
        }

    }
}
