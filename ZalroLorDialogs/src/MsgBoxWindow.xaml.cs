/*
 * A message window whose content comes from a MsgBoxInformation, which is bound as the DataContext
 * on load. The window re-centres itself on its owner whenever its rendered size changes. It closes
 * itself from DoubleAnimation_Completed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ZalroLor.Dialogs
{
    /// <summary>
    /// MsgBoxWindow.xaml 的交互逻辑
    /// </summary>
    partial class MsgBoxWindow : Window
    {
        [DllImport("user32", EntryPoint = "SetWindowLong")]
        static extern uint SetWindowLong(IntPtr hwnd, int nIndex, int NewLong);

        [DllImport("user32", EntryPoint = "GetWindowLong")]
        static extern int GetWindowLong(IntPtr hwnd, int nIndex);

        public MessageBoxResult MsgBoxResult { get; protected set; }

        private MsgBoxInformation MsgBoxInfo { get; set; }

        public MsgBoxWindow(MsgBoxInformation msgBoxInfo)
        {
            InitializeComponent();

            MsgBoxInfo = msgBoxInfo;
        }

        /// <summary>
        /// Only OK-only boxes get this extended window style, added to the ones they have. The
        /// handle exists from this point on, which is why it is set here and not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            if (MsgBoxInfo != null && MsgBoxInfo.Button == MessageBoxButton.OK)
            {
                IntPtr hw = new WindowInteropHelper(this).Handle;
                SetWindowLong(hw, -20, GetWindowLong(hw, -20) | 0x20);
            }

            base.OnSourceInitialized(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            if (Owner != null)
            {
                // 指定Left,Top时 必须先指白窗口位置
                this.WindowStartupLocation = WindowStartupLocation.Manual;

                // Each offset is half the leftover space, added to the owner's position. For
                // example, an owner 800 wide and a box 300 wide gives Left = owner.Left + 250. A
                // box larger than the owner gets a negative offset and overhangs both sides.
                double Left = (this.Owner.ActualWidth - sizeInfo.NewSize.Width)/2;
                double Top = (this.Owner.ActualHeight - sizeInfo.NewSize.Height)/2;

                this.Top = this.Owner.Top + Top;
                this.Left = this.Owner.Left + Left;
            }

            base.OnRenderSizeChanged(sizeInfo);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting the DataContext on Loaded makes the bindings inside WorkingArea resolve
            // against the info object that was passed to the constructor.
            this.WorkingArea.DataContext = this.MsgBoxInfo;
        }

        private void DoubleAnimation_Completed(object sender, EventArgs e)
        {
            // Closing here ends the box without any button press.
            this.Close();
        }


        /// <summary>
        /// A plain data carrier filled by MsgBox. Nothing here raises change notifications, so
        /// edits made after binding don't reach the window.
        /// </summary>
        internal class MsgBoxInformation
        {
            public string MessageBoxText { get; set; }
            public string Caption { get; set; }
            public MessageBoxButton Button { get; set; }
            public BitmapImage TextIco { get; set; }
            public TimeSpan KeepTimeSpan { get; set; }
        }
    }
}
