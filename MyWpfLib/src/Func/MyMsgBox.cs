/*
 * Shows a modal error box with only an OK button, taking the title before the message.
 */
using System.Windows;

namespace MyWpfLib.Func
{
    public class MyMsgBox
    {
        ///<summary>エラー表示（OKボタンのみ）</summary>
        public static void ErrOK(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
