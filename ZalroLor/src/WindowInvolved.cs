using System.Reflection;
using System.Windows;

namespace ZalroLor.Methods
{
    /// <summary>
    /// 窗口状态相关方法
    /// </summary>
    public static class WindowInvolved
    {
        private static readonly FieldInfo _showingAsDialog = typeof(Window).GetField("_showingAsDialog", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// 窗口是否由ShowDialog打开
        /// </summary>
        public static bool IsModelWindow(Window window)
        {
            // WPF keeps this flag privately while ShowDialog runs; nothing public tells it.
            return (bool)_showingAsDialog.GetValue(window);
        }
    }
}
