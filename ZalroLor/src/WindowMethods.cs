using System;
using System.Windows;
using System.Windows.Interop;

namespace ZalroLor
{
    /// <summary>
    /// 窗口辅助方法
    /// </summary>
    public static class WindowMethods
    {
        /// <summary>
        /// 窗口能否作为Owner: 不为空且已显示(有窗口句柄)
        /// </summary>
        public static bool IsValidWindow(Window window)
        {
            // A window never shown, or already closed, has no handle, and setting it as Owner throws.
            return window != null && new WindowInteropHelper(window).Handle != IntPtr.Zero;
        }
    }
}
