// Stand-in for WPF's System.Windows.MessageBox, used only when the tests run on Linux, where .NET
// has no WPF: nothing is shown; the answer comes from a queue a test may fill, else None.
using System.Collections.Generic;

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }

    public enum MessageBoxImage { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static class MessageBox
    {
        public static readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();

        public static string LastText { get; private set; }

        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK, MessageBoxImage.None);

        public static MessageBoxResult Show(string messageBoxText, string caption) => Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) => Show(messageBoxText, caption, button, MessageBoxImage.None);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            LastText = messageBoxText;
            return Answers.Count > 0 ? Answers.Dequeue() : MessageBoxResult.None;
        }
    }
}
