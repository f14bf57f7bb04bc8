/*
 * Shows a MsgBoxWindow. The public Show maps a MessageBoxImage to one of the bundled icon images
 * and then calls the private overload with an OK button, no caption, modeless display and a
 * 20-second keep time.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ZalroLor.Dialogs
{
    /// <summary>
    /// 消息窗口辅助类
    /// </summary>
    public sealed class MsgBox
    {
        public static void Show(Window owner, string messageBoxText, MessageBoxImage messageBoxImage = MessageBoxImage.None)
        {
            BitmapImage bitmap = null;
            // MessageBoxImage has aliased members (Asterisk equals Information, Hand equals Error
            // and Stop, Exclamation equals Warning), so each case also covers its aliases. None
            // and any other value fall to the default icon.
            switch (messageBoxImage)
            {
                case MessageBoxImage.Asterisk:
                    bitmap = new BitmapImage(new Uri("Resources/Asterisk.png", UriKind.RelativeOrAbsolute));
                    break;
                case MessageBoxImage.Hand:
                    bitmap = new BitmapImage(new Uri("Resources/Error.png", UriKind.RelativeOrAbsolute));
                    break;
                case MessageBoxImage.Exclamation:
                    bitmap = new BitmapImage(new Uri("Resources/Exclamation.png", UriKind.RelativeOrAbsolute));
                    break;
                case MessageBoxImage.Question:
                    bitmap = new BitmapImage(new Uri("Resources/Question.png", UriKind.RelativeOrAbsolute));
                    break;
                default:
                    bitmap = new BitmapImage(new Uri("Resources/Hand.png", UriKind.RelativeOrAbsolute));
                    break;
            }
            // The false argument selects Show over ShowDialog, so this call returns without
            // waiting for the box.
            MsgBox.Show(owner, messageBoxText, null, MessageBoxButton.OK, bitmap, false, new TimeSpan(0, 0, 20));
        }

        private static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button,
            BitmapImage textIco, bool IsShowDialog, TimeSpan keepTimeSpan)
        {
            MsgBoxWindow msgBoxWin = new MsgBoxWindow(new MsgBoxWindow.MsgBoxInformation()
            {
                Button = button,
                Caption = caption,
                KeepTimeSpan = keepTimeSpan,
                MessageBoxText = messageBoxText,
                TextIco = textIco,

            });

            if (WindowMethods.IsValidWindow(owner))
            {
                msgBoxWin.Owner = owner;
            }
            if (IsShowDialog)
            {
                msgBoxWin.ShowDialog();
            }
            else
            {
                msgBoxWin.Show();
            }

            // On the modeless path Show returns immediately, so this reads the result before the
            // user has had any chance to act.
            return msgBoxWin.MsgBoxResult;
        }
    }
}
